/*
 * Holds the Skyr cup food's stats and recipe, with defaults in the field initializers. Bind
 * replaces each field with the value from the SkyrCup configuration section, passing the field's
 * current value as the default.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong
{
    /// <summary>Settings of the Skyr cup food.</summary>
    internal sealed class SkyrCupSettings
    {
        private const string Section = "SkyrCup";

        public bool Enabled = true;
        public float Health = 50f;
        public float Stamina = 20f;
        /// <summary>
        /// Eitr has no initializer and so defaults to 0.
        /// </summary>
        public float Eitr;
        /// <summary>
        /// 1800 seconds is 30 minutes.
        /// </summary>
        public float Duration = 1800f;
        public float Regen = 3f;

        public string CraftingStation = "Cauldron";
        public string Ingredients = "ChickenEgg:2,Cloudberry:2,Honey:1";
        public int Amount = 2;

        public void Bind(ConfigFile config)
        {
            Enabled = config.Bind(Section, "Enabled", Enabled, "Adds the Skyr cup (food) to the game.").Value;
            Health = config.Bind(Section, "Health", Health, "Health the food gives.").Value;
            Stamina = config.Bind(Section, "Stamina", Stamina, "Stamina the food gives.").Value;
            Eitr = config.Bind(Section, "Eitr", Eitr, "Eitr the food gives.").Value;
            Duration = config.Bind(Section, "DurationSeconds", Duration, "How long the food lasts, in seconds.").Value;
            Regen = config.Bind(Section, "HealthRegen", Regen, "Health regeneration per tick.").Value;

            // The configuration only accepts station names from Jotunn's acceptable-value list.
            CraftingStation = config.Bind(Section, "CraftingStation", CraftingStation, new ConfigDescription("Where the cup is made.", CraftingStations.GetAcceptableValueList())).Value;
            Ingredients = config.Bind(Section, "Ingredients", Ingredients, "Comma separated list of ItemPrefab:Amount.").Value;
            // The amount is taken as read, with no lower bound.
            Amount = config.Bind(Section, "Amount", Amount, "Cups produced per craft.").Value;
        }
    }
}
