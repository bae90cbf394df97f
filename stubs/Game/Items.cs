// Stand-in for the game's own assembly: items, inventories, the object database, effect lists,
// sounds and the translations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public static class StringExtensionMethods
{
	/// <summary>A hash that stays the same across runs and machines.</summary>
	public static int GetStableHashCode(this string text)
	{
		// The game's GetStableHashCode mixes two interleaved hashes of alternating characters;
		// this single-pass hash gives other numbers for the same text, so no hash from here
		// matches one from the game.
		unchecked
		{
			var hash = 5381;
			foreach (var c in text)
			{
				hash = hash * 33 ^ c;
			}
			return hash;
		}
	}
}

public class ItemDrop : MonoBehaviour
{
	/// <summary>The items lying in the world.</summary>
	public static readonly List<ItemDrop> s_instances = new();

	public ItemData m_itemData = new();

	private void Awake() => s_instances.Add(this);

	[Serializable]
	public class ItemData
	{
		public SharedData m_shared = new();
		public int m_stack = 1;
		public GameObject m_dropPrefab;

		public ItemData Clone() => (ItemData)MemberwiseClone();

		public enum ItemType
		{
			None,
			Material,
			Consumable
		}

		[Serializable]
		public class SharedData
		{
			public string m_name = "";
			public string m_description = "";
			public Sprite[] m_icons = [];
			public ItemType m_itemType = ItemType.Material;
			public StatusEffect m_consumeStatusEffect;
			public float m_food;
			public float m_foodStamina;
			public float m_foodEitr;
			public float m_foodBurnTime;
			public float m_foodRegen;
			public float m_weight = 1f;
			public int m_maxStackSize = 1;
		}
	}
}

/// <summary>Width times height slots, each holding one stack.</summary>
public class Inventory(string name, int w, int h)
{
	private readonly List<ItemDrop.ItemData> m_inventory = new();

	public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
	public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

	public bool CanAddItem(GameObject prefab, int stack = -1)
	{
		var data = prefab.GetComponent<ItemDrop>().m_itemData;
		var max = data.m_shared.m_maxStackSize;
		var room = m_inventory.Where(i => i.m_shared.m_name == data.m_shared.m_name).Sum(i => max - i.m_stack)
			+ (w * h - m_inventory.Count) * max;
		return room >= (stack < 0 ? data.m_stack : stack);
	}

	public bool AddItem(GameObject prefab, int amount)
	{
		if (!CanAddItem(prefab, amount))
		{
			return false;
		}
		var data = prefab.GetComponent<ItemDrop>().m_itemData;
		var max = data.m_shared.m_maxStackSize;
		foreach (var slot in m_inventory.Where(i => i.m_shared.m_name == data.m_shared.m_name))
		{
			var part = Math.Min(amount, max - slot.m_stack);
			slot.m_stack += part;
			amount -= part;
		}
		for (; amount > 0; amount -= max)
		{
			var item = data.Clone();
			item.m_stack = Math.Min(amount, max);
			item.m_dropPrefab = prefab;
			m_inventory.Add(item);
		}
		return true;
	}

	public void RemoveItem(string name, int amount)
	{
		foreach (var slot in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
		{
			var part = Math.Min(amount, slot.m_stack);
			slot.m_stack -= part;
			amount -= part;
			if (slot.m_stack <= 0)
			{
				m_inventory.Remove(slot);
			}
		}
	}

	public void RemoveOneItem(ItemDrop.ItemData item)
	{
		if (--item.m_stack <= 0)
		{
			m_inventory.Remove(item);
		}
	}
}

public class ObjectDB
{
	public static ObjectDB instance;

	public readonly List<GameObject> m_items = new();
	public readonly List<StatusEffect> m_StatusEffects = new();

	public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
	public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(e => e.NameHash() == nameHash);
}

/// <summary>Every prefab that can be placed in the world, by name.</summary>
public class ZNetScene
{
	public static ZNetScene instance;

	public readonly List<GameObject> m_prefabs = new();

	public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
}

[Serializable]
public class EffectList
{
	public EffectData[] m_effectPrefabs = [];

	/// <summary>Spawns the enabled prefabs at the position; attached ones follow the parent.</summary>
	public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f)
	{
		// Only m_enabled, m_prefab, m_attach and m_scale are used here; the game's Create also
		// honours entries such as m_variant, m_randomRotation and m_childTransform.
		var made = new List<GameObject>();
		foreach (var effect in m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab != null))
		{
			var instance = Object.Instantiate(effect.m_prefab, basePos, baseRot);
			if (effect.m_attach && baseParent != null)
			{
				instance.transform.parent = baseParent;
			}
			if (effect.m_scale)
			{
				instance.transform.localScale *= scale;
			}
			made.Add(instance);
		}
		return made.ToArray();
	}

	[Serializable]
	public class EffectData
	{
		public GameObject m_prefab;
		public bool m_enabled = true;
		public int m_variant = -1;
		public bool m_attach;
		public bool m_follow;
		public bool m_inheritParentRotation;
		public bool m_inheritParentScale;
		public bool m_multiplyParentVisualScale;
		public bool m_randomRotation;
		public bool m_scale;
		public string m_childTransform = "";
	}
}

/// <summary>A sound effect: which clips it plays and how.</summary>
public class ZSFX : MonoBehaviour
{
	public AudioClip[] m_audioClips = [];
	public float m_minPitch = 1f, m_maxPitch = 1f, m_minVol = 1f, m_maxVol = 1f, m_minDelay, m_maxDelay;
	public string m_closedCaptionToken = "", m_secondaryCaptionToken = "";
}

/// <summary>Replaces each $token with the selected language's text, English when it has none.</summary>
public class Localization
{
	public static Localization instance { get; } = new();

	private readonly Dictionary<string, Dictionary<string, string>> m_translations = new();
	private string m_language = "English";

	private Localization()
	{
		AddWord("English", "KEY_Use", "E");
		AddWord("English", "item_coins", "Coins");
		AddWord("English", "inventory_full", "Your inventory is full");
		AddWord("English", "msg_cantconsume", "You can't consume this right now");
	}

	public string GetSelectedLanguage() => m_language;
	public void SetLanguage(string language) => m_language = language;

	public void AddWord(string language, string key, string text)
	{
		if (!m_translations.TryGetValue(language, out var words))
		{
			m_translations[language] = words = new Dictionary<string, string>();
		}
		words[key] = text;
	}

	/// <summary>
	/// A token found in neither language stays as written, $ included, where the game shows the key
	/// in brackets instead.
	/// </summary>
	public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m =>
		Word(m_language, m.Groups[1].Value) ?? Word("English", m.Groups[1].Value) ?? m.Value);

	private string Word(string language, string key) =>
		m_translations.TryGetValue(language, out var words) && words.TryGetValue(key, out var text) ? text : null;
}
