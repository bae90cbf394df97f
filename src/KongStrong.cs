/*
 * Holds the per-drink settings and binds them to BepInEx config entries, with one section per
 * drink key. ConfigBinder wraps ConfigFile.Bind and moves a stored value to the new default when
 * it still equals a default shipped earlier for that key. Drink.Bind reads each gameplay and
 * recipe setting through it, so a drink's fields hold configured values only after Bind has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace KongStrong;

internal static class ConfigBinder
{
	/// <summary>
	/// Returns the stored value after any migration. If the old default was 5 and the new one is 8,
	/// a stored 5 becomes 8 and a stored 7 stays 7. Without oldDefaults the stored value is
	/// returned unchanged.
	/// </summary>
	public static T Bind<T>(ConfigFile config, string section, string key, T value, ConfigDescription description,
		IEnumerable<T>? oldDefaults = null)
	{
		// Returns the value already in the file, or writes value as the default when the key is
		// new.
		var entry = config.Bind(section, key, value, description);

		// If the value still matches a default this pack used to ship, the user never
		// touched it - take the new default. Anything else is a deliberate choice.
		if (oldDefaults != null && !Equals(entry.Value, value) && oldDefaults.Any(old => Equals(entry.Value, old)))
		{
			entry.Value = value;
		}

		return entry.Value;
	}

	/// <summary>
	/// Shorthand for a plain text description with no acceptable-value list.
	/// </summary>
	public static T Bind<T>(ConfigFile config, string section, string key, T value, string description,
		IEnumerable<T>? oldDefaults = null)
	{
		return Bind(config, section, key, value, new ConfigDescription(description), oldDefaults);
	}
}

/// <summary>
/// One drink: its item look, an optional fermenter step, buff values and recipe. Each gameplay and
/// recipe field starts at a code default that Bind replaces with the configured value.
/// </summary>
internal sealed class Drink
{
	public string Key;
	public string PrefabName;
	public bool CausesCrash;

	public string[] BasePrefabs = { "MeadStaminaMinor", "MeadStaminaMedium", "MeadTasty" };

	// Item data.
	public string? Texture;
	public Color? Glow;
	public float Weight = 0.5f;
	public int StackSize = 20;
	public float ModelScale = 1f;
	public bool Shout = true;
	public string Model = "can";
	public float Metallic = 0.55f;
	public float Smoothness = 0.6f;

	// Fermented drinks brew in the fermenter from a base.
	public bool Fermented;
	public string FermenterBase = "MeadBaseTasty";
	public int FermenterYield = 6;

	// Gameplay - the buff and, where the drink carries one, a resistance. All configurable.
	public bool Enabled = true;
	public float Duration = 300f;
	public bool ReturnsEmpty = true;
	public float InstantStamina;
	public float InstantEitr;
	public float HealOverTime;
	public int StaminaRegenBonus;
	public int HealthRegenBonus;
	public int EitrRegenBonus;
	public int SpeedBonus;
	public int RunStaminaReduction;
	public int JumpStaminaReduction;
	public float CarryWeightBonus;
	public HitData.DamageModifier FireResistance;
	public HitData.DamageModifier FrostResistance;
	public HitData.DamageModifier PoisonResistance;

	// Configured recipe.
	public string CraftingStation = "Cauldron";
	public string Ingredients = "";
	public int Amount = 1;

	// What earlier versions of the pack used to ship, per config key. A changed default only
	// reaches a key the user never touched, one still equal to what was written here.
	public Dictionary<string, string[]> Previous = new();

	/// <summary>
	/// Derived from Key in lower case; the key "Ultra" gives the token "kong_ultra" and the
	/// resource "KongStrong.ultra.png".
	/// </summary>
	public string Token => "kong_" + Key.ToLowerInvariant();
	public string IconResource => "KongStrong." + Key.ToLowerInvariant() + ".png";
	public string BasePrefabName => PrefabName + "Base";

	/// <summary>
	/// Every entry lives in the section named by Key, so drinks with the same Key read the same
	/// entries. Each field's current value is passed as the default, so fields must be set before
	/// Bind runs.
	/// </summary>
	public void Bind(ConfigFile config)
	{
		Enabled = B(config, "Enabled", Enabled, "Adds this drink to the game.");
		Duration = B(config, "DurationSeconds", Duration, "How long the buff lasts, in seconds.");
		InstantStamina = B(config, "InstantStamina", InstantStamina, "Stamina restored immediately when drinking.");
		InstantEitr = B(config, "InstantEitr", InstantEitr, "Eitr restored immediately when drinking.");
		HealOverTime = B(config, "HealOverTime", HealOverTime, "Health restored over the first 10 seconds.");
		StaminaRegenBonus = B(config, "StaminaRegenBonusPercent", StaminaRegenBonus, "Faster stamina regeneration, in percent.");
		HealthRegenBonus = B(config, "HealthRegenBonusPercent", HealthRegenBonus, "Faster health regeneration, in percent.");
		EitrRegenBonus = B(config, "EitrRegenBonusPercent", EitrRegenBonus, "Faster eitr regeneration, in percent.");
		SpeedBonus = B(config, "MoveSpeedBonusPercent", SpeedBonus, "Faster movement, in percent.");
		RunStaminaReduction = B(config, "RunStaminaReductionPercent", RunStaminaReduction, "Less stamina used while running, in percent.");
		JumpStaminaReduction = B(config, "JumpStaminaReductionPercent", JumpStaminaReduction, "Less stamina used per jump, in percent.");
		CarryWeightBonus = B(config, "CarryWeightBonus", CarryWeightBonus, "Extra carry weight.");
		FireResistance = B(config, "FireResistance", FireResistance,
			"Fire damage while the buff is active. Normal = no change, Resistant = half damage.");
		FrostResistance = B(config, "FrostResistance", FrostResistance,
			"Frost damage while the buff is active. Resistant or better also prevents freezing.");
		PoisonResistance = B(config, "PoisonResistance", PoisonResistance,
			"Poison damage while the buff is active.");
		ReturnsEmpty = B(config, "ReturnsEmpty", ReturnsEmpty, "Drinking leaves an empty can or bottle (Leergut) in the inventory.");

		// Recipe: station and ingredients, plus how much one craft yields.
		CraftingStation = ConfigBinder.Bind(config, Key, "CraftingStation", CraftingStation,
			new ConfigDescription(Fermented
					? "Where the fermenter base is crafted."
					: "Where the drink is crafted.",
				CraftingStations.GetAcceptableValueList()),
			Old("CraftingStation"));
		// Stored as free text of comma-separated ItemPrefab:Amount pairs; nothing here checks the
		// format.
		Ingredients = ConfigBinder.Bind(config, Key, "Ingredients", Ingredients,
			"Comma separated list of ItemPrefab:Amount" + (Fermented ? " for the fermenter base." : "."),
			Old("Ingredients"));
		Amount = B(config, "Amount", Amount,
			Fermented ? "Fermenter bases produced per craft." : "Drinks produced per craft.");

		// Non-fermented drinks get no FermenterYield entry and keep the code default.
		if (Fermented)
		{
			FermenterYield = B(config, "FermenterYield", FermenterYield,
				"Drinks one base turns into in the fermenter.");
		}
	}

	/// <summary>
	/// Binds without migration, so a changed default never reaches an existing entry for these
	/// keys.
	/// </summary>
	private T B<T>(ConfigFile config, string key, T value, string description)
	{
		return ConfigBinder.Bind(config, Key, key, value, description);
	}

	/// <summary>
	/// Only the CraftingStation and Ingredients bindings use this, so Previous entries for other
	/// keys have no effect. A key with no entry yields an empty sequence, which matches nothing.
	/// </summary>
	private IEnumerable<string> Old(string key)
	{
		return Previous.TryGetValue(key, out var values) ? values : Enumerable.Empty<string>();
	}
}
