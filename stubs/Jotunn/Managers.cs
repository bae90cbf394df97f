// Replaces the Jotunn library: the managers that register the custom content with the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Managers;

public class PrefabManager
{
	public static PrefabManager Instance { get; } = new();

	private readonly Dictionary<string, GameObject> _prefabs = new();
	private GameObject _holder;

	/// <summary>Raised by the host once the game's vanilla content exists.</summary>
	public static event Action OnVanillaPrefabsAvailable;

	public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

	public GameObject GetPrefab(string name) =>
		_prefabs.GetValueOrDefault(name) ?? ZNetScene.instance?.GetPrefab(name) ?? ObjectDB.instance?.GetItemPrefab(name);

	public GameObject CreateClonedPrefab(string name, string baseName) => CreateClonedPrefab(name, GetPrefab(baseName));

	/// <summary>An inactive template copy (it does not wake up), found by its new name.</summary>
	public GameObject CreateClonedPrefab(string name, GameObject basePrefab)
	{
		if (!_holder)
		{
			_holder = new GameObject("JotunnPrefabs");
			_holder.SetActive(false);
		}
		var clone = Object.Instantiate(basePrefab, _holder.transform);
		clone.name = name;
		_prefabs[name] = clone;
		return clone;
	}

	public static class Cache
	{
		/// <summary>A game asset of that type by name.</summary>
		public static T GetPrefab<T>(string name) where T : Object =>
			ObjectDB.instance.m_StatusEffects.Concat<Object>(ObjectDB.instance.m_items).Concat(ZNetScene.instance.m_prefabs)
				.OfType<T>().FirstOrDefault(o => o.name == name);
	}
}

public class ItemManager
{
	public static ItemManager Instance { get; } = new();

	public readonly List<CustomItem> Items = new();
	public readonly List<CustomStatusEffect> StatusEffects = new();
	public readonly List<CustomItemConversion> ItemConversions = new();

	/// <summary>The item becomes known to ObjectDB and the scene; its recipe stays with it.</summary>
	public bool AddItem(CustomItem item)
	{
		Items.Add(item);
		ObjectDB.instance.m_items.Add(item.ItemPrefab);
		ZNetScene.instance.m_prefabs.Add(item.ItemPrefab);
		return true;
	}

	public bool AddStatusEffect(CustomStatusEffect effect)
	{
		StatusEffects.Add(effect);
		ObjectDB.instance.m_StatusEffects.Add(effect.StatusEffect);
		return true;
	}

	public bool AddItemConversion(CustomItemConversion conversion)
	{
		ItemConversions.Add(conversion);
		return true;
	}
}

public class PieceManager
{
	public static PieceManager Instance { get; } = new();

	public readonly List<CustomPiece> Pieces = new();

	/// <summary>The piece goes on its table and becomes a prefab that can be placed.</summary>
	public bool AddPiece(CustomPiece piece)
	{
		Pieces.Add(piece);
		ZNetScene.instance.m_prefabs.Add(piece.PiecePrefab);
		return true;
	}
}

public static class GUIManager
{
	/// <summary>The start runs a client with a screen, so never headless.</summary>
	public static bool IsHeadless() => false;
}

public class LocalizationManager
{
	public static LocalizationManager Instance { get; } = new();

	private readonly CustomLocalization _localization = new();

	public CustomLocalization GetLocalization() => _localization;
}
