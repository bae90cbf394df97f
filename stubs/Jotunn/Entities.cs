// Replaces the Jotunn library: the custom entities, applied to the game's prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities;

/// <summary>A clone of the base prefab under the new name, with the config applied to its item data.</summary>
public class CustomItem
{
	public CustomItem(string name, string basePrefabName, ItemConfig config)
	{
		ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
		ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
		Config = config;
		var shared = ItemDrop.m_itemData.m_shared;
		shared.m_name = config.Name ?? shared.m_name;
		shared.m_description = config.Description ?? shared.m_description;
		shared.m_icons = config.Icon != null ? [config.Icon] : shared.m_icons;
		shared.m_weight = config.Weight >= 0f ? config.Weight : shared.m_weight;
		shared.m_maxStackSize = config.StackSize > 0 ? config.StackSize : shared.m_maxStackSize;
	}

	public GameObject ItemPrefab { get; }
	public ItemDrop ItemDrop { get; }
	/// <summary>Holds the recipe: station, amount and requirements.</summary>
	public ItemConfig Config { get; }
}

/// <summary>A piece prefab with the config applied to its Piece.</summary>
public class CustomPiece
{
	public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config)
	{
		PiecePrefab = prefab;
		Piece = prefab.GetComponent<Piece>();
		Config = config;
		Piece.m_name = config.Name;
		Piece.m_description = config.Description;
		Piece.m_icon = config.Icon;
		Piece.m_category = Enum.Parse<Piece.PieceCategory>(config.Category);
		Piece.m_craftingStation = string.IsNullOrEmpty(config.CraftingStation) ? null
			: PrefabManager.Instance.GetPrefab(config.CraftingStation)?.GetComponent<CraftingStation>();
		Piece.m_resources = config.Requirements.Select(r => new Piece.Requirement
		{
			m_resItem = PrefabManager.Instance.GetPrefab(r.Item)?.GetComponent<ItemDrop>(),
			m_amount = r.Amount,
			m_amountPerLevel = r.AmountPerLevel,
			m_recover = r.Recover
		}).ToArray();
	}

	public GameObject PiecePrefab { get; }
	public Piece Piece { get; }
	public PieceConfig Config { get; }
}

public class CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
{
	public StatusEffect StatusEffect { get; } = statusEffect;
}

public class CustomItemConversion(FermenterConversionConfig config)
{
	public FermenterConversionConfig Config { get; } = config;
}

/// <summary>One mod's translations, handed on to the game's localization.</summary>
public class CustomLocalization
{
	public void AddTranslation(string language, Dictionary<string, string> tokens)
	{
		foreach (var (key, text) in tokens)
		{
			Localization.instance.AddWord(language, key, text);
		}
	}
}
