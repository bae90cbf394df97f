// Stand-in for the game's own assembly: pieces, beds, containers, the network view and a plain
// game loop.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

public interface Hoverable
{
	string GetHoverText();
	string GetHoverName();
}

public interface Interactable
{
	bool Interact(Humanoid user, bool hold, bool alt);
	bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Bed : MonoBehaviour, Interactable
{
	private static Bed s_current;

	public bool IsCurrent() => s_current == this;

	/// <summary>A new bed becomes the spawn point; the current one lets the player sleep at night.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool Interact(Humanoid human, bool repeat, bool alt)
	{
		if (!IsCurrent())
		{
			s_current = this;
			human.Message(MessageHud.MessageType.Center, "$msg_spawnpointset");
			return true;
		}
		if (!EnvMan.CanSleep())
		{
			human.Message(MessageHud.MessageType.Center, "$msg_cantsleep");
			return false;
		}
		human.Message(MessageHud.MessageType.Center, "$msg_sleeping");
		return true;
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public static class EnvMan
{
	/// <summary>The time of day from 0 to 1, set by the host; noon is 0.5.</summary>
	public static float DayFraction { get; set; } = 0.5f;

	public static bool CanSleep() => DayFraction < 0.25f || DayFraction > 0.75f;
}

/// <summary>The networked data of one placed object; this client owns what it places.</summary>
public class ZDO
{
	private readonly Dictionary<string, int> m_ints = new();

	public int GetInt(string key, int defaultValue = 0) => m_ints.TryGetValue(key, out var value) ? value : defaultValue;
	public void Set(string key, int value) => m_ints[key] = value;
}

public class ZNetView : MonoBehaviour
{
	[System.NonSerialized]
	private ZDO m_zdo;

	private void Awake() => m_zdo = new ZDO();

	public ZDO GetZDO() => m_zdo;
	public bool IsValid() => m_zdo != null;
	public bool IsOwner() => m_zdo != null;

	public void ClaimOwnership()
	{
	}
}

public class Container : MonoBehaviour, Interactable
{
	public string m_name = "Container";
	public int m_width = 3;
	public int m_height = 2;
	public GameObject m_open;
	public GameObject m_closed;

	[System.NonSerialized]
	private Inventory m_inventory;

	public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, m_width, m_height);

	/// <summary>Opens the inventory; the open look shows until it is closed again.</summary>
	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		GetInventory();
		SetInUse(true);
		return true;
	}

	public void SetInUse(bool inUse)
	{
		m_open?.SetActive(inUse);
		m_closed?.SetActive(!inUse);
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

public class Piece : MonoBehaviour
{
	public string m_name = "";
	public string m_description = "";
	public Sprite m_icon;
	public int m_comfort;
	public PieceCategory m_category;
	public CraftingStation m_craftingStation;
	public Requirement[] m_resources = [];

	public enum PieceCategory
	{
		Misc,
		Crafting,
		BuildingWorkbench,
		BuildingStonecutter,
		Furniture
	}

	[System.Serializable]
	public class Requirement
	{
		public ItemDrop m_resItem;
		public int m_amount = 1;
		public int m_amountPerLevel;
		public bool m_recover = true;
	}
}

public class WearNTear : MonoBehaviour
{
	public GameObject m_new;
	public GameObject m_worn;
	public GameObject m_broken;
	public float m_health = 100f;
	public GameObject[] m_fragmentRoots;
}

public class CraftingStation : MonoBehaviour
{
	public string m_name = "";
}

/// <summary>The host's part: starts the game with its vanilla content and moves time on.</summary>
public static class Game
{
	public static Player Start(string folder)
	{
		Paths.GameRootPath = folder;
		ObjectDB.instance = new ObjectDB();
		ZNetScene.instance = new ZNetScene();
		Vanilla.Create();
		var go = new GameObject("Player");
		go.AddComponent<ZSyncAnimation>();
		Player.m_localPlayer = go.AddComponent<Player>();
		Player.m_localPlayer.m_guardianSE = ObjectDB.instance.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
		return Player.m_localPlayer;
	}

	/// <summary>Moves time on, resumes the coroutines that are due and ages the player's effects.</summary>
	public static void Step(float seconds)
	{
		Time.time += seconds;
		Coroutine.RunDue();
		Player.m_localPlayer?.GetSEMan().Update(seconds);
	}
}
