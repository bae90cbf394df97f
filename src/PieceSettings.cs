/*
 * Holds one hammer piece's enable flag and ingredient list, overwritten by Bind from config
 * section Key, using the current values as defaults.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace KongStrong
{
    internal sealed class PieceSettings
    {
        public string Key, Ingredients;
        public bool Enabled = true;

        public void Bind(ConfigFile config)
        {
            Enabled = config.Bind(Key, "Enabled", Enabled, "Adds this piece to the hammer.").Value;
            Ingredients = config.Bind(Key, "Ingredients", Ingredients, "Comma separated list of ItemPrefab:Amount.").Value;
        }
    }
}
