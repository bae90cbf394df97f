/*
 * Weakens repeated drinks of the mod's status effect. Caffeine keeps a static list of recent drink
 * times. When an SE_Kong is set up on the local player, it registers the drink, scales its own
 * stat fields by the tolerance percentage before base.Setup runs, and may add the heart racing
 * effect. It also starts a delayed power animation. Stop adds the Crash effect only when the drink
 * has expired and CausesCrash is set. Crash, HeartRacing, PowerEffects and the settings are static
 * fields shared by every drink.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace KongStrong
{
    /// <summary>
    /// Drinking a can is weaker the second and further time in a row. The count runs from the
    /// first drink and is over after <see cref="ToleranceSettings.WindowMinutes"/> with no drink.
    /// </summary>
    internal sealed class ToleranceSettings
    {
        public bool Enabled = true;
        public float WindowMinutes = 15f;
        public int SecondDrinkPercent = 50;
        public int FurtherDrinkPercent = 25;
        /// <summary>
        /// With the defaults, the third drink inside the window also starts heart racing; 0 or less
        /// turns that off.
        /// </summary>
        public int HeartRacingFromDrink = 3;
    }

    /// <summary>The times of the drinks within the tolerance window.</summary>
    internal static class Caffeine
    {
        private static readonly List<float> Drinks = new List<float>();

        /// <summary>
        /// Returns how many drinks, this one included, fall within the window.
        /// </summary>
        public static int Register(float now, float window)
        {
            // Entries older than the window are dropped, and so are any later than now. With a 900
            // s window, drinks at 0 and 600 and now = 1000, the first is dropped and the count
            // becomes 2.
            Drinks.RemoveAll(time => now - time > window || time > now);
            Drinks.Add(now);
            return Drinks.Count;
        }
    }

    /// <summary>The status effect of a drink.</summary>
    internal class SE_Kong : SE_Stats
    {
        internal static ToleranceSettings Tolerance = new ToleranceSettings();
        internal static bool PowerAnimation = true;

        /// <summary>
        /// A field accessor for Character's non-public m_zanim, used to trigger the animation.
        /// </summary>
        private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> Zanim =
            AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

        internal static StatusEffect Crash;
        internal static StatusEffect HeartRacing;

        /// <summary>Played with the power animation.</summary>
        internal static EffectList PowerEffects;

        /// <summary>Set while the power animation plays.</summary>
        internal static float SuppressGuardianPowerUntil;

        /// <summary>Adds the crash effect once this effect has run out.</summary>
        public bool CausesCrash;

        /// <summary>
        /// Tolerance is applied before base.Setup, so the base setup works with the already scaled
        /// values.
        /// </summary>
        public override void Setup(Character character)
        {
            if (character != null && character == Player.m_localPlayer)
            {
                ApplyTolerance(character);

                if (PowerAnimation)
                {
                    character.StartCoroutine(PlayPowerAnimation(character));
                }
            }

            base.Setup(character);
        }

        public override void Stop()
        {
            base.Stop();

            // IsDone limits the crash to an effect that ran out, and only the local player gets
            // it.
            if (CausesCrash && Crash != null && IsDone() && m_character != null && m_character == Player.m_localPlayer)
            {
                m_character.GetSEMan().AddStatusEffect(Crash.NameHash(), true);
            }
        }

        /// <summary>Plays the power animation shortly after the drink, unless the character is busy.</summary>
        private static IEnumerator PlayPowerAnimation(Character character)
        {
            yield return new WaitForSeconds(0.5f);

            // The checks come after the wait because the character may have died, attacked or
            // become busy in that half second.
            if (character == null || character.IsDead() || character.InAttack() || character.InDodge() || !character.CanMove())
            {
                yield break;
            }

            ZSyncAnimation animations = Zanim(character);
            if (animations != null)
            {
                // SuppressGuardianPowerUntil marks a 3-second window starting when the gpower
                // trigger is set.
                SuppressGuardianPowerUntil = Time.time + 3f;
                animations.SetTrigger("gpower");
            }

            // The effects play even when no animation component was found, as long as the
            // character was free to act.
            PowerEffects?.Create(character.transform.position, character.transform.rotation, character.transform, 1f);
        }

        /// <summary>Any drink that is still running.</summary>
        public static bool HasActiveDrink(Character character)
        {
            // Returns true for any SE_Kong, subclasses included, regardless of which drink it is.
            foreach (StatusEffect effect in character.GetSEMan().GetStatusEffects())
            {
                if (effect is SE_Kong)
                {
                    return true;
                }
            }

            return false;
        }

        private void ApplyTolerance(Character character)
        {
            if (!Tolerance.Enabled)
            {
                return;
            }

            // Minutes become seconds: the default of 15 gives a 900 s window.
            int drink = Caffeine.Register(Time.time, Tolerance.WindowMinutes * 60f);
            if (drink < 2)
            {
                return;
            }

            // The second drink uses SecondDrinkPercent and later ones FurtherDrinkPercent. 25
            // becomes a factor of 0.25, and Clamp01 limits the factor to 0..1, so 150 acts as 100.
            float percent = drink == 2 ? Tolerance.SecondDrinkPercent : Tolerance.FurtherDrinkPercent;
            Scale(Mathf.Clamp01(percent / 100f));
            character.Message(MessageHud.MessageType.TopLeft, "$msg_kong_tolerance");

            if (HeartRacing != null && Tolerance.HeartRacingFromDrink > 0 && drink >= Tolerance.HeartRacingFromDrink)
            {
                character.GetSEMan().AddStatusEffect(HeartRacing.NameHash(), true);
            }
        }

        /// <summary>
        /// Flat amounts and additive modifiers are multiplied by the factor directly; regen
        /// multipliers go through ScaleMultiplier.
        /// </summary>
        private void Scale(float factor)
        {
            m_staminaUpFront *= factor;
            m_eitrUpFront *= factor;
            m_healthOverTime *= factor;

            m_staminaRegenMultiplier = ScaleMultiplier(m_staminaRegenMultiplier, factor);
            m_healthRegenMultiplier = ScaleMultiplier(m_healthRegenMultiplier, factor);
            m_eitrRegenMultiplier = ScaleMultiplier(m_eitrRegenMultiplier, factor);
            m_speedModifier *= factor;
            m_runStaminaDrainModifier *= factor;
            m_jumpStaminaUseModifier *= factor;
            m_addMaxCarryWeight *= factor;
        }

        /// <summary>Only the part of a multiplier above 1 is scaled, so 1 is no change.</summary>
        private static float ScaleMultiplier(float multiplier, float factor)
        {
            // With factor 0.5, a multiplier of 1.5 becomes 1.25, while 0.8 is returned unchanged
            // because only values above 1 are scaled.
            return multiplier <= 1f ? multiplier : 1f + (multiplier - 1f) * factor;
        }
    }
}
