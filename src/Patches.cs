/*
 * Harmony patches that act only for the local player. A bed refuses sleep while SE_Kong reports an
 * active drink, and guardian power is blocked once while SE_Kong's suppression time lies ahead. A
 * consumed item with an empty counterpart returns that empty.
 */
using HarmonyLib;
using UnityEngine;

namespace KongStrong
{
    internal static class Patches
    {
        /// <summary>
        /// While false, BedInteract always lets the original Interact run.
        /// </summary>
        internal static bool TooAwakeToSleep = true;

        [HarmonyPatch(typeof(Bed), nameof(Bed.Interact))]
        [HarmonyPrefix]
        private static bool BedInteract(Bed __instance, Humanoid human, bool repeat, ref bool __result)
        {
            if (!TooAwakeToSleep || repeat || human == null || human != Player.m_localPlayer) return true;
            // A bed is refused only when IsCurrent and EnvMan.CanSleep both hold; otherwise the
            // original runs.
            if (!__instance.IsCurrent() || !EnvMan.CanSleep() || !SE_Kong.HasActiveDrink(human)) return true;
            human.Message(MessageHud.MessageType.Center, "$msg_kong_tooawake");
            __result = false;
            return false;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
        [HarmonyPrefix]
        private static bool ActivateGuardianPower(Player __instance, ref bool __result)
        {
            if (__instance != Player.m_localPlayer || Time.time > SE_Kong.SuppressGuardianPowerUntil) return true;
            // Clearing the window after one blocked use lets the next activation through.
            SE_Kong.SuppressGuardianPowerUntil = 0f;
            __result = false;
            return false;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        [HarmonyPostfix]
        private static void ConsumeItem(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            if (!__result || item == null || __instance != Player.m_localPlayer) return;
            // A null name or missing prefab means nothing is given.
            string empty = KongStrongPlugin.EmptyFor(item.m_shared.m_name);
            var prefab = empty == null || ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(empty);
            if (prefab == null) return;
            var inventory = __instance.GetInventory();
            if (inventory.CanAddItem(prefab))
            {
                inventory.AddItem(prefab, 1);
                return;
            }
            // Pack full: drop it at the player.
            var t = __instance.transform;
            Object.Instantiate(prefab, t.position + t.forward * 0.5f + Vector3.up,
                Quaternion.identity);
        }
    }
}
