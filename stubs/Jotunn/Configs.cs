// Replaces the Jotunn library: the configs that describe items, pieces and conversions.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn.Configs;

public class ItemConfig
{
	public string Name { get; set; }
	public string Description { get; set; }
	public Sprite Icon { get; set; }
	/// <summary>Below 0: the base prefab's value stays.</summary>
	public float Weight { get; set; } = -1f;
	public int StackSize { get; set; } = -1;
	public string CraftingStation { get; set; }
	public int Amount { get; set; } = 1;
	public RequirementConfig[] Requirements { get; set; } = [];
}

public class PieceConfig
{
	public string Name { get; set; }
	public string Description { get; set; }
	public Sprite Icon { get; set; }
	public string PieceTable { get; set; }
	public string Category { get; set; }
	public string CraftingStation { get; set; }
	public RequirementConfig[] Requirements { get; set; } = [];
}

public class RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
{
	public string Item { get; set; } = item;
	public int Amount { get; set; } = amount;
	public int AmountPerLevel { get; set; } = amountPerLevel;
	public bool Recover { get; set; } = recover;
}

public class FermenterConversionConfig
{
	public string FromItem { get; set; }
	public string ToItem { get; set; }
	public int ProducedItems { get; set; } = 4;
}

/// <summary>The game's crafting stations: constants hold the internal names.</summary>
public static class CraftingStations
{
	public const string None = "";
	public const string Workbench = "piece_workbench";
	public const string Forge = "forge";
	public const string Stonecutter = "piece_stonecutter";
	public const string Cauldron = "piece_cauldron";
	public const string ArtisanTable = "piece_artisanstation";
	public const string BlackForge = "blackforge";
	public const string GaldrTable = "piece_magetable";

	private static readonly Dictionary<string, string> ByFriendlyName = new()
	{
		[nameof(None)] = None, [nameof(Workbench)] = Workbench, [nameof(Forge)] = Forge, [nameof(Stonecutter)] = Stonecutter,
		[nameof(Cauldron)] = Cauldron, [nameof(ArtisanTable)] = ArtisanTable, [nameof(BlackForge)] = BlackForge, [nameof(GaldrTable)] = GaldrTable
	};

	/// <summary>The internal name of a friendly name; any other name is returned as it is.</summary>
	public static string GetInternalName(string name) => name != null && ByFriendlyName.TryGetValue(name, out var internalName) ? internalName : name;

	public static AcceptableValueList<string> GetAcceptableValueList() => new(ByFriendlyName.Keys.ToArray());
}

/// <summary>
/// Jotunn's PieceCategories also holds other categories, such as Crafting; this stub keeps only
/// these two.
/// </summary>
public static class PieceCategories
{
	public const string Misc = "Misc";
	public const string Furniture = "Furniture";
}

/// <summary>
/// Jotunn's PieceTables also names the cultivator and hoe tables; this stub keeps only the hammer.
/// </summary>
public static class PieceTables
{
	public const string Hammer = "_HammerPieceTable";
}
