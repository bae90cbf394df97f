/*
 * Builds the English texts for the plugin's localization tokens and hands them to Jotunn's
 * LocalizationManager in a single AddTranslation call. Register reads each drink through the get
 * callback and the cup through SkyrCupSettings, so bonuses, durations and the fermenter yield are
 * frozen into the texts as they stand when it runs. AddDrink writes five tokens per drink from one
 * Stats text, so the item description and the status effect tooltip show the same lines. Line,
 * Resistance, Time and Num format single values with the invariant culture, and Join drops every
 * empty piece so zero values and Normal modifiers leave no blank lines.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Jotunn.Managers;

namespace KongStrong
{
    /// <summary>
    /// English texts for every token the plugin shows. Other languages fall back to them.
    /// </summary>
    internal static class Texts
    {
        /// <summary>
        /// Registers the texts. Descriptions and tooltips carry the configured values, so this must
        /// run after the drinks and the cup are bound.
        /// </summary>
        public static void Register(System.Func<string, Drink> get, SkyrCupSettings cup)
        {
            // Keys are the tokens without their leading $; assigning the same key twice keeps only
            // the last text.
            Dictionary<string, string> texts = new Dictionary<string, string>();

            // The strings passed to get pick the drink; the token keys come from each drink's own
            // Token, not from these strings.
            AddDrink(texts, get("SugarFree"), "Kong Strong Sugar Free", "All the kick, none of the sugar.");
            AddDrink(texts, get("Classic"), "Kong Strong Classic", "The original, full of sugar. A sugar crash may follow when it wears off.");
            AddDrink(texts, get("Skyr"), "Kong Skyr Energy", "Thick Nordic skyr with a shot of energy. Carry more, heal faster.");
            AddDrink(texts, get("XXL"), "Kong Strong XXL", "A whole canister for long trips. Also refills a Kong tap.");
            AddDrink(texts, get("Frost"), "Kong Strong Frost", "Ice cold, for the mountains.");
            AddDrink(texts, get("Toxic"), "Kong Strong Toxic", "Glows green. Keeps the swamp poison at bay.");
            AddDrink(texts, get("Eitr"), "Kong Strong Eitr", "Magecap and sap for the mage in a hurry.");
            AddDrink(texts, get("MetBombe"), "Kong MetBombe", "Mead and energy drink in one bottle. Brewed, not canned.");

            // The fermenter turns one base into FermenterYield bottles, at least one.
            Drink met = get("MetBombe");
            // E.g. a yield of 3 reads "turns it into 3 Kong MetBombe", while 0 or -2 reads as 1.
            int yield = met.FermenterYield < 1 ? 1 : met.FermenterYield;
            // The base item's tokens extend the MetBombe's own token with "_base".
            texts["item_" + met.Token + "_base"] = "Kong MetBombe base";
            texts["item_" + met.Token + "_base_desc"] = "Honey, raspberries and Sugar Free, ready to ferment. The fermenter turns it into "
                + yield.ToString(CultureInfo.InvariantCulture) + " Kong MetBombe.";

            texts["item_kong_empty"] = "Leergut";
            texts["item_kong_empty_desc"] = "An empty can or bottle. Take it to the deposit machine for coins, or stack a can pyramid.";

            texts["item_kong_skyrcup"] = "Kong Skyr cup";
            // Worked example: Health 20, Stamina 0, Eitr 5 and Duration 600 give "Health +20",
            // "Eitr +5" and "Lasts 10 min" on separate lines, the zero stamina line dropped by
            // Join.
            texts["item_kong_skyrcup_desc"] = "Creamy skyr with cloudberries and honey.\n\n"
                + Join(Line(cup.Health, "Health ", ""), Line(cup.Stamina, "Stamina ", ""), Line(cup.Eitr, "Eitr ", ""),
                    "Lasts " + Time(cup.Duration));

            texts["se_kong_stop"] = "The Kong wears off.";
            texts["se_kong_crash"] = "Sugar crash";
            texts["se_kong_crash_tooltip"] = "The Classic has worn off. Stamina regenerates slower and you move slower.";
            texts["se_kong_crash_start"] = "Sugar crash!";
            texts["se_kong_heartracing"] = "Heart racing";
            texts["se_kong_heartracing_tooltip"] = "Too many drinks in a row. Health and stamina regenerate slower.";
            texts["se_kong_heartracing_start"] = "Your heart is racing!";

            texts["piece_kong_fridge"] = "Kong fridge";
            texts["piece_kong_fridge_desc"] = "Keeps your drinks cold. A 4 by 4 storage.";
            texts["piece_kong_pyramid"] = "Kong can pyramid";
            texts["piece_kong_pyramid_desc"] = "A proud pyramid of empties. Adds a little comfort.";
            texts["piece_kong_automat"] = "Deposit machine";
            texts["piece_kong_automat_desc"] = "Takes your empties and pays coins for them.";
            texts["piece_kong_automat_use"] = "Deposit empties";
            texts["piece_kong_tap"] = "Kong tap";
            texts["piece_kong_tap_desc"] = "An XXL canister on a stand. Pours drinks until it runs dry.";
            texts["piece_kong_tap_use"] = "Pour a drink";
            texts["piece_kong_tap_refill"] = "Refill with an XXL";

            texts["msg_kong_noempties"] = "You have no empties.";
            // {0} and {1} are stored as they are; nothing in Register fills them in.
            texts["msg_kong_deposit"] = "Deposited {0} empties for {1} coins.";
            texts["msg_kong_tapempty"] = "The tap is empty.";
            texts["msg_kong_refilled"] = "The tap is full again.";
            texts["msg_kong_tooawake"] = "You are too awake to sleep.";
            texts["msg_kong_tolerance"] = "Caffeine tolerance: this drink works less.";

            // Everything is added only once the dictionary is complete, so if any step above
            // throws, for example on a null drink from get, none of the texts are registered.
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", texts);
        }

        /// <summary>Adds the item and status effect tokens of one drink.</summary>
        private static void AddDrink(Dictionary<string, string> texts, Drink drink, string name, string flavour)
        {
            // Computed once and used for both the item description and the tooltip, so the two
            // cannot disagree.
            string stats = Stats(drink);
            texts["item_" + drink.Token] = name;
            // Flavour, a blank line, then the stat lines and the duration; with no non-zero stats
            // it is just the flavour, a blank line and the "Lasts" line.
            texts["item_" + drink.Token + "_desc"] = flavour + "\n\n" + Join(stats, "Lasts " + Time(drink.Duration));
            texts["se_" + drink.Token] = name;
            texts["se_" + drink.Token + "_tooltip"] = stats;
            texts["se_" + drink.Token + "_start"] = name + " kicks in!";
        }

        /// <summary>The configured values of a drink, one per line, leaving out those that are zero.</summary>
        private static string Stats(Drink d)
        {
            // Lines come out in this fixed order. The two stamina reductions are negated so they
            // read as a drop: RunStaminaReduction 25 gives "Run stamina -25%".
            return Join(
                Line(d.InstantStamina, "Stamina ", " at once"),
                Line(d.InstantEitr, "Eitr ", " at once"),
                Line(d.HealOverTime, "Health ", " over 10 s"),
                Line(d.StaminaRegenBonus, "Stamina regen ", "%"),
                Line(d.HealthRegenBonus, "Health regen ", "%"),
                Line(d.EitrRegenBonus, "Eitr regen ", "%"),
                Line(d.SpeedBonus, "Move speed ", "%"),
                Line(-d.RunStaminaReduction, "Run stamina ", "%"),
                Line(-d.JumpStaminaReduction, "Jump stamina ", "%"),
                Line(d.CarryWeightBonus, "Carry weight ", ""),
                Resistance(d.FireResistance, "Fire"),
                Resistance(d.FrostResistance, "Frost"),
                Resistance(d.PoisonResistance, "Poison"));
        }

        /// <summary>A signed value with its label, or an empty text for zero.</summary>
        private static string Line(float value, string label, string unit)
        {
            // Only an exact zero is dropped; 0.04 is kept and, since Num rounds to one decimal,
            // prints as "Stamina +0 at once".
            if (value == 0f)
            {
                return "";
            }

            // Positive values get an explicit +, negative ones their - from Num: 15 with "Stamina
            // regen " and "%" gives "Stamina regen +15%".
            return label + (value > 0f ? "+" : "") + Num(value) + unit;
        }

        /// <summary>A damage modifier in words, e.g. "Fire: very resistant", or an empty text for Normal.</summary>
        private static string Resistance(HitData.DamageModifier modifier, string label)
        {
            // Normal is the no-change modifier and is left out like a zero value.
            if (modifier == HitData.DamageModifier.Normal)
            {
                return "";
            }

            // The regex puts a space at each lower-to-upper case boundary of the enum name before
            // lowering it, so VeryWeak with "Poison" gives "Poison: very weak" and Immune gives
            // "Fire: immune".
            return label + ": " + Regex.Replace(modifier.ToString(), "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
        }

        /// <summary>Seconds as a readable time: minutes from one minute on, seconds below.</summary>
        private static string Time(float seconds)
        {
            // 60 s is the switch point: 59 gives "59 s", 60 gives "1 min", 90 gives "1.5 min" and
            // 100 gives "1.7 min".
            return seconds >= 60f ? Num(seconds / 60f) + " min" : Num(seconds) + " s";
        }

        private static string Num(float value)
        {
            // At most one decimal, rounded, with no trailing .0 (12 gives "12", 12.34 gives
            // "12.3"); the invariant culture keeps the point as "." on any system locale.
            return value.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>Joins the lines that are not empty.</summary>
        private static string Join(params string[] lines)
        {
            List<string> kept = new List<string>();
            foreach (string line in lines)
            {
                // Both null and empty strings are skipped, so passing only empty lines returns an
                // empty string rather than blank lines.
                if (!string.IsNullOrEmpty(line))
                {
                    kept.Add(line);
                }
            }

            return string.Join("\n", kept);
        }
    }
}
