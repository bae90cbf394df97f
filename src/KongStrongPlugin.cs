/*
 * Registers a BepInEx plugin that uses Jotunn to add a set of drink items, two follow-up debuffs,
 * an empty container item, a food cup and pieces to the game. Awake binds every configuration
 * value, registers texts and applies the Harmony patches, then waits for the vanilla prefabs
 * before AddContent builds everything else. AddContent creates the debuffs first, because
 * CreateEffect reads SE_Kong.Crash when it builds each drink's status effect, and wraps every step
 * in Try so one failure is logged and the rest still load. State is shared with other classes
 * through statics: the ReturnsEmpty set read by EmptyFor, the SE_Kong fields and KongTap.Effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace KongStrong
{
    /// <summary>
    /// Jotunn's network compatibility check requires every peer to run this plugin, with versions
    /// matching at the minor level.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class KongStrongPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as the BepInEx plugin id and as the Harmony instance id passed in Awake.
        /// </summary>
        public const string PluginGUID = "synolin.kongstrong";
        public const string PluginName = "Kong Strong Energy";
        public const string PluginVersion = "1.2.2";

        /// <summary>
        /// Default table of drinks. Awake hands each entry to Drink.Bind before any content exists.
        /// AddContent later reads Enabled, Key, PrefabName and the stats from the bound entries.
        /// Key is the lookup used by Get and _effects, and its lower-case form names the icon.
        /// </summary>
        private readonly Drink[] _drinks =
        {
            new Drink
            {
                // SugarFree is the first choice for KongTap.Effect, and MetBombe's ingredients
                // name its prefab, KongStrongSugarFree.
                Key = "SugarFree",
                PrefabName = "KongStrongSugarFree",
                Texture = "tex_can_sugarfree",
                Duration = 300f,
                InstantStamina = 40f,
                StaminaRegenBonus = 50,
                SpeedBonus = 10,
                RunStaminaReduction = 25,
                JumpStaminaReduction = 25,
                Ingredients = "Blueberries:3,Thistle:1,MushroomYellow:1",
                Amount = 2,
                Previous = { ["Ingredients"] = new[] { "Honey:1,Raspberry:3" }, ["CraftingStation"] = new[] { "Workbench" } }
            },
            new Drink
            {
                Key = "Classic",
                PrefabName = "KongStrongClassic",
                CausesCrash = true,
                Texture = "tex_can_classic",
                Duration = 180f,
                InstantStamina = 80f,
                StaminaRegenBonus = 75,
                SpeedBonus = 15,
                RunStaminaReduction = 25,
                JumpStaminaReduction = 25,
                Ingredients = "Honey:2,Raspberry:3,Bloodbag:1,MushroomYellow:1",
                Amount = 2,
                Previous = { ["Ingredients"] = new[] { "Honey:2,Raspberry:3" }, ["CraftingStation"] = new[] { "Workbench" } }
            },
            new Drink
            {
                Key = "Skyr",
                PrefabName = "KongSkyrEnergy",
                Model = "skyr",
                Shout = false,
                Texture = "tex_skyr",
                Metallic = 0f,
                Smoothness = 0.35f,
                BasePrefabs = new[] { "MeadTasty", "MeadStaminaMinor" },
                Duration = 600f,
                InstantStamina = 20f,
                StaminaRegenBonus = 25,
                HealthRegenBonus = 25,
                CarryWeightBonus = 50f,
                Ingredients = "ChickenEgg:1,Honey:1,Blueberries:2",
                Amount = 2,
                Previous = { ["Ingredients"] = new[] { "Honey:1,Blueberries:3,DeerMeat:1" } }
            },
            new Drink
            {
                Key = "XXL",
                PrefabName = "KongStrongXXL",
                Model = "canister",
                Texture = "tex_xxl",
                Metallic = 0f,
                Smoothness = 0.4f,
                BasePrefabs = new[] { "MeadStaminaMedium", "MeadStaminaMinor" },
                Weight = 19f,
                StackSize = 1,
                ModelScale = 1.8f,
                ReturnsEmpty = false,
                FireResistance = HitData.DamageModifier.Resistant,
                Duration = 1200f,
                InstantStamina = 40f,
                StaminaRegenBonus = 50,
                SpeedBonus = 10,
                RunStaminaReduction = 25,
                JumpStaminaReduction = 25,
                Ingredients = "Vineberry:6,MushroomSmokePuff:3,MushroomYellow:3",
                Amount = 1,
                Previous = { ["Ingredients"] = new[] { "Honey:5,Raspberry:15" }, ["CraftingStation"] = new[] { "Workbench" } }
            },
            new Drink
            {
                Key = "Frost",
                PrefabName = "KongStrongFrost",
                Texture = "tex_can_frost",
                Glow = new Color(0.6f, 0.85f, 1f),
                FrostResistance = HitData.DamageModifier.Resistant,
                Duration = 600f,
                InstantStamina = 30f,
                StaminaRegenBonus = 25,
                SpeedBonus = 5,
                RunStaminaReduction = 15,
                JumpStaminaReduction = 15,
                Ingredients = "Blueberries:3,FreezeGland:1,MushroomYellow:1",
                Amount = 2
            },
            new Drink
            {
                Key = "Toxic",
                PrefabName = "KongStrongToxic",
                Texture = "tex_can_toxic",
                Glow = new Color(0.55f, 1f, 0.45f),
                PoisonResistance = HitData.DamageModifier.Resistant,
                Duration = 600f,
                InstantStamina = 30f,
                StaminaRegenBonus = 25,
                SpeedBonus = 5,
                RunStaminaReduction = 15,
                JumpStaminaReduction = 15,
                Ingredients = "Blueberries:2,Ooze:1,Thistle:1,MushroomYellow:1",
                Amount = 2
            },
            new Drink
            {
                Key = "Eitr",
                PrefabName = "KongStrongEitr",
                Texture = "tex_can_eitr",
                Glow = new Color(0.8f, 0.55f, 1f),
                Duration = 600f,
                InstantStamina = 20f,
                InstantEitr = 25f,
                StaminaRegenBonus = 25,
                EitrRegenBonus = 50,
                Ingredients = "Sap:1,MushroomMagecap:1,MushroomYellow:1,Blueberries:2",
                Amount = 2
            },
            new Drink
            {
                Key = "MetBombe",
                PrefabName = "KongMetBombe",
                Fermented = true,
                Shout = false,
                Model = "meadbottle",
                Texture = "tex_metbombe",
                Metallic = 0.1f,
                Smoothness = 0.7f,
                BasePrefabs = new[] { "MeadTasty", "MeadStaminaMinor" },
                FermenterBase = "MeadBaseTasty",
                Weight = 1f,
                StackSize = 10,
                ReturnsEmpty = false,
                Duration = 300f,
                HealOverTime = 50f,
                StaminaRegenBonus = 50,
                SpeedBonus = 10,
                RunStaminaReduction = 25,
                JumpStaminaReduction = 25,
                Ingredients = "Honey:5,KongStrongSugarFree:2,Raspberry:5",
                Amount = 1,
                FermenterYield = 6
            }
        };

        /// <summary>
        /// Bound in Awake, handed to Texts.Register, and read by AddSkyrCup for the cup's recipe
        /// and food values.
        /// </summary>
        private readonly SkyrCupSettings _skyrCup = new SkyrCupSettings();

        /// <summary>
        /// One category is shared by every drink effect and by both debuffs.
        /// </summary>
        private const string StatusCategory = "kongstrong";
        /// <summary>
        /// Prefab name of the empty item. AddEmpty creates it, and EmptyFor hands the name out.
        /// </summary>
        private const string EmptyPrefab = "KongLeergut";
        /// <summary>
        /// Cache of procedural meshes keyed by model name. Each mesh is built once and shared by
        /// every item that uses the same model.
        /// </summary>
        private readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();

        // Everything that leaves an empty behind, by its item name.
        private static readonly HashSet<string> ReturnsEmpty = new HashSet<string>();
        /// <summary>
        /// Static so the static EmptyFor can read it. BindGeneral sets it once at startup.
        /// </summary>
        private static bool _emptiesEnabled = true;

        /// <summary>
        /// Sugar crash settings copied from config in BindGeneral. The penalties are percentages
        /// that AddContent turns into multipliers.
        /// </summary>
        private bool _crashEnabled;
        private float _crashDuration;
        private int _crashRegenPenalty;
        private int _crashSpeedPenalty;

        /// <summary>
        /// Heart racing settings. _heartEnabled is derived from the tolerance's
        /// HeartRacingFromDrink, not bound on its own.
        /// </summary>
        private bool _heartEnabled;
        private float _heartDuration;
        private int _heartHealthPenalty;
        private int _heartStaminaPenalty;

        private bool _dumpPrefabs;
        private bool _customModels;
        private bool _shout;
        private float _shoutVolume;
        private string _shoutFile;
        private float _shoutBoost;
        /// <summary>
        /// Built at most once, the first time CreateEffect meets a drink whose base has a status
        /// effect. It stays null when no clip loads.
        /// </summary>
        private GameObject _shoutSfx;
        /// <summary>
        /// Set before the load attempt, so a missing or unreadable file is tried only once.
        /// </summary>
        private bool _shoutLoaded;
        /// <summary>
        /// Status effect of each added drink, keyed by Drink.Key. AddContent uses it to choose
        /// KongTap.Effect.
        /// </summary>
        private readonly Dictionary<string, SE_Kong> _effects = new Dictionary<string, SE_Kong>();

        /// <summary>
        /// Returns the empty's prefab name when empties are on and the item name was registered by
        /// AddDrink, otherwise null. The token to pass is an item name of the form "$item_" plus
        /// the drink's Token, because that is what AddDrink stores.
        /// </summary>
        internal static string EmptyFor(string itemToken)
        {
            return _emptiesEnabled && ReturnsEmpty.Contains(itemToken) ? EmptyPrefab : null;
        }

        /// <summary>
        /// Only binds configuration and hooks events here, because vanilla prefabs are not
        /// available yet. The content itself is created in AddContent once Jotunn raises
        /// OnVanillaPrefabsAvailable.
        /// </summary>
        private void Awake()
        {
            foreach (Drink drink in _drinks)
            {
                drink.Bind(Config);
            }
            _skyrCup.Bind(Config);
            Pieces.Bind(Config);
            BindGeneral();
            // Texts gets Get as its drink lookup, so it can only ask for keys that exist in
            // _drinks.
            Texts.Register(Get, _skyrCup);

            Harmony.CreateAndPatchAll(typeof(Patches), PluginGUID);
            PrefabManager.OnVanillaPrefabsAvailable += AddContent;
        }

        /// <summary>
        /// Each setting's Value is copied into a field or static once. Edits made to the config
        /// while the game runs are not picked up by these copies.
        /// </summary>
        private void BindGeneral()
        {
            Patches.TooAwakeToSleep = Config.Bind("General", "TooAwakeToSleep", true,
                "Beds refuse to let you sleep while a Kong buff is active.").Value;
            _emptiesEnabled = Config.Bind("General", "Empties", true,
                "Drinks leave an empty (Leergut) behind, for the deposit machine and the can pyramid.").Value;

            _crashEnabled = Config.Bind("SugarCrash", "Enabled", true,
                "Urban Classic is followed by a sugar crash when its buff runs out.").Value;
            _crashDuration = Config.Bind("SugarCrash", "DurationSeconds", 60f,
                "How long the sugar crash lasts, in seconds.").Value;
            _crashRegenPenalty = Config.Bind("SugarCrash", "StaminaRegenPenaltyPercent", 25,
                "Slower stamina regeneration during the crash, in percent.").Value;
            _crashSpeedPenalty = Config.Bind("SugarCrash", "MoveSpeedPenaltyPercent", 5,
                "Slower movement during the crash, in percent.").Value;

            // SE_Kong.Tolerance is a shared static object, and its fields are set in place rather
            // than replaced.
            ToleranceSettings tolerance = SE_Kong.Tolerance;
            tolerance.Enabled = Config.Bind("CaffeineTolerance", "Enabled", true,
                "Drinks taken shortly after each other work less.").Value;
            tolerance.WindowMinutes = Config.Bind("CaffeineTolerance", "WindowMinutes", 15f,
                "Drinks within this many minutes count as drunk in a row.").Value;
            tolerance.SecondDrinkPercent = Config.Bind("CaffeineTolerance", "SecondDrinkEffectPercent", 50,
                "Strength of the second drink in a row, in percent.").Value;
            tolerance.FurtherDrinkPercent = Config.Bind("CaffeineTolerance", "FurtherDrinkEffectPercent", 25,
                "Strength of the third and every further drink in a row, in percent.").Value;
            tolerance.HeartRacingFromDrink = Config.Bind("CaffeineTolerance", "HeartRacingFromDrink", 3,
                "From this drink in a row on you get heart racing. 0 turns it off.").Value;

            // Any value of 0 or below turns heart racing off, and AddContent then never creates
            // that debuff.
            _heartEnabled = tolerance.HeartRacingFromDrink > 0;
            _heartDuration = Config.Bind("HeartRacing", "DurationSeconds", 120f,
                "How long heart racing lasts, in seconds.").Value;
            _heartHealthPenalty = Config.Bind("HeartRacing", "HealthRegenPenaltyPercent", 50,
                "Slower health regeneration during heart racing, in percent.").Value;
            _heartStaminaPenalty = Config.Bind("HeartRacing", "StaminaRegenPenaltyPercent", 25,
                "Slower stamina regeneration during heart racing, in percent.").Value;

            _shout = ConfigBinder.Bind(Config, "Sound", "Shout", true,
                "Every Kong Strong drink (cans, XXL, tap) is followed by a shouted \"D K!\".", new[] { false });
            _customModels = Config.Bind("General", "CustomModels", true,
                "Cans, bottles and the canister get their own models. Off: they look like the vanilla meads.").Value;
            SE_Kong.PowerAnimation = Config.Bind("General", "PowerAnimation", true,
                "Drinking Kong raises your arms like activating a Forsaken power, with Eikthyr's glow.").Value;
            // AcceptableValueRange keeps the volume between 0 and 1.
            _shoutVolume = ConfigBinder.Bind(Config, "Sound", "ShoutVolume", 1f,
                new ConfigDescription("Volume of the shout (the clip itself is raised to full level).",
                    new AcceptableValueRange<float>(0f, 1f)), new[] { 0.8f });
            // A relative path is resolved against BepInEx's config folder in LoadShout, and an
            // absolute path is used as is.
            _shoutFile = Config.Bind("Sound", "CustomShoutFile", "KongStrong/shout.wav",
                "Your own 16 bit PCM WAV for the shout, relative to BepInEx/config or absolute. The mod ships no sound; without this file nothing is played.").Value;
            // Ranges from 1 to 8. LoadShout passes it to Sounds.Normalize as the boost factor.
            _shoutBoost = Config.Bind("Sound", "ShoutBoost", 2.5f,
                new ConfigDescription("Makes the shout louder than full scale allows by soft limiting (1 = off).",
                    new AcceptableValueRange<float>(1f, 8f))).Value;
            _dumpPrefabs = Config.Bind("Debug", "DumpPrefabs", false,
                "Logs the structure of some vanilla prefabs once at startup (development aid).").Value;
        }

        /// <summary>
        /// Enumerable.First throws InvalidOperationException when no drink has the key, so callers
        /// must pass one of the keys in _drinks.
        /// </summary>
        private Drink Get(string key)
        {
            return _drinks.First(d => d.Key == key);
        }

        /// <summary>
        /// Unsubscribes first, so the content is added only once even if the event is raised again.
        /// </summary>
        private void AddContent()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= AddContent;

            if (_dumpPrefabs)
            {
                PrefabDump.Dump(Logger, "MeadStaminaMinor", "MeadStaminaMedium", "MeadTasty", "MeadBaseTasty",
                    "QueensJam", "Coins", "piece_chest_wood", "piece_chest", "piece_workbench", "piece_table",
                    "piece_banner01", "piece_bench01", "barrell", "fermenter", "piece_cauldron");
                PrefabDump.ExportIcons(Logger, "MeadStaminaMinor", "MeadTasty", "MeadBaseTasty", "MeadFrostResist",
                    "MeadPoisonResist", "MeadEitrMinor", "QueensJam", "CarrotSoup", "Coins", "Blueberries",
                    "Honey", "Raspberry", "FreezeGland", "Bronze", "piece_chest_wood", "fermenter", "piece_cauldron");
            }

            // Built only when the crash is on and at least one enabled drink causes it. It must
            // come before the drinks, since CreateEffect checks SE_Kong.Crash. With the defaults,
            // a 25 percent regen penalty gives a stamina regen multiplier of 0.75, and a 5 percent
            // speed penalty gives a modifier of -0.05.
            Try("the sugar crash", () =>
            {
                if (_crashEnabled && _drinks.Any(d => d.Enabled && d.CausesCrash))
                {
                    SE_Kong.Crash = AddDebuff("SE_KongSugarCrash", "se_kong_crash", "crash", _crashDuration,
                        1f - _crashRegenPenalty / 100f, 1f, -_crashSpeedPenalty / 100f);
                }
            });
            // Also needs caffeine tolerance, which is what triggers heart racing. With the
            // defaults, the stamina multiplier is 1 - 0.25 = 0.75 and the health multiplier is 1 -
            // 0.5 = 0.5, with no speed change.
            Try("heart racing", () =>
            {
                if (_heartEnabled && SE_Kong.Tolerance.Enabled)
                {
                    SE_Kong.HeartRacing = AddDebuff("SE_KongHeartRacing", "se_kong_heartracing", "heartracing",
                        _heartDuration, 1f - _heartStaminaPenalty / 100f, 1f - _heartHealthPenalty / 100f, 0f);
                }
            });
            Try("the power effect", AddPowerEffect);
            Try(EmptyPrefab, AddEmpty);
            // Each drink gets its own Try, so an exception skips only that drink. A failed drink
            // has no entry in _effects.
            foreach (Drink drink in _drinks.Where(d => d.Enabled))
            {
                Try(drink.PrefabName, () => AddDrink(drink));
            }
            if (_skyrCup.Enabled)
            {
                Try("KongSkyrCup", AddSkyrCup);
            }
            // The tap prefers the SugarFree effect and falls back to XXL. If neither was added,
            // the tap gets null.
            KongTap.Effect = _effects.TryGetValue("SugarFree", out SE_Kong sugarFree) ? sugarFree
                : _effects.TryGetValue("XXL", out SE_Kong xxl) ? xxl : null;
            // Pieces gets the same requirement parser and error wrapper that the items use.
            Pieces.Register(ParseRequirements, Try);
        }

        /// <summary>
        /// Any name not listed falls back to the can mesh, for example "can". That mesh is still
        /// cached under the given name, so each distinct name builds its own copy once.
        /// </summary>
        private Mesh MeshFor(string model)
        {
            if (!_meshes.TryGetValue(model, out Mesh mesh))
            {
                mesh = model == "skyr" ? Models.SkyrBottle()
                    : model == "canister" ? Models.Canister()
                    : model == "meadbottle" ? Models.MeadBottle()
                    : model == "barrel" ? Models.Barrel()
                    : model == "cup" ? Models.Cup()
                    : model == "crushed" ? Models.CrushedCan()
                    : Models.Can();
                _meshes[model] = mesh;
            }
            return mesh;
        }

        /// <summary>
        /// If the cloned prefab also carries a Piece, that piece takes over the item's name,
        /// description and icon, so both show the same text. The mesh and material are replaced
        /// only when custom models are on, and otherwise the cloned vanilla look stays.
        /// </summary>
        private void Dress(CustomItem item, string model, string texture, float metallic, float smoothness,
            Color? glow, Sprite icon)
        {
            Piece piece = item.ItemPrefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = item.ItemDrop.m_itemData.m_shared.m_name;
                piece.m_description = item.ItemDrop.m_itemData.m_shared.m_description;
                piece.m_icon = icon;
            }
            if (_customModels)
            {
                Visuals.ApplyItem(item.ItemPrefab, MeshFor(model), Visuals.ItemMaterial(texture, metallic, smoothness),
                    glow);
            }
        }

        /// <summary>
        /// Looks up Eikthyr's power effect in Jotunn's cache, and falls back to ObjectDB by stable
        /// hash. Its start effects are copied without their sound. Entries whose root has a ZSFX
        /// are dropped. Entries with sound further down are cloned, and the ZSFX and AudioSource
        /// components are removed from the clone. If nothing is left, SE_Kong.PowerEffects is not
        /// assigned here.
        /// </summary>
        private void AddPowerEffect()
        {
            StatusEffect eikthyr = PrefabManager.Cache.GetPrefab<StatusEffect>("GP_Eikthyr")
                ?? ObjectDB.instance?.GetStatusEffect("GP_Eikthyr".GetStableHashCode());
            if (eikthyr == null)
            {
                Logger.LogWarning("GP_Eikthyr not found, drinking plays the power animation without the glow.");
                return;
            }
            List<EffectList.EffectData> kept = new List<EffectList.EffectData>();
            EffectList.EffectData[] raw = eikthyr.m_startEffects?.m_effectPrefabs ?? new EffectList.EffectData[0];
            foreach (EffectList.EffectData effect in raw)
            {
                // A ZSFX on the root marks a pure sound effect, so the whole entry is skipped
                // rather than cloned.
                if (effect == null || effect.m_prefab == null || effect.m_prefab.GetComponent<ZSFX>() != null)
                {
                    continue;
                }
                GameObject prefab = effect.m_prefab;
                // The clone, prefixed "kong_", keeps the vanilla prefab intact, so Eikthyr's own
                // effect still plays its sound. DestroyImmediate removes the components from the
                // clone at once.
                if (prefab.GetComponentInChildren<ZSFX>(true) != null
                    || prefab.GetComponentInChildren<AudioSource>(true) != null)
                {
                    prefab = PrefabManager.Instance.CreateClonedPrefab("kong_" + effect.m_prefab.name, effect.m_prefab);
                    foreach (ZSFX zsfx in prefab.GetComponentsInChildren<ZSFX>(true))
                    {
                        UnityEngine.Object.DestroyImmediate(zsfx);
                    }
                    foreach (AudioSource audio in prefab.GetComponentsInChildren<AudioSource>(true))
                    {
                        UnityEngine.Object.DestroyImmediate(audio);
                    }
                }
                // A new EffectData copies every placement setting but points at the possibly
                // cloned prefab. The vanilla list is left untouched.
                kept.Add(new EffectList.EffectData
                {
                    m_prefab = prefab,
                    m_enabled = effect.m_enabled,
                    m_variant = effect.m_variant,
                    m_attach = effect.m_attach,
                    m_follow = effect.m_follow,
                    m_inheritParentRotation = effect.m_inheritParentRotation,
                    m_inheritParentScale = effect.m_inheritParentScale,
                    m_multiplyParentVisualScale = effect.m_multiplyParentVisualScale,
                    m_randomRotation = effect.m_randomRotation,
                    m_scale = effect.m_scale,
                    m_childTransform = effect.m_childTransform
                });
            }
            // The log names the kept prefabs and gives the size of the original list, so dropped
            // entries show in the count.
            Logger.LogInfo("Power effect from GP_Eikthyr: "
                + string.Join(", ", kept.Select(v => v.m_prefab.name)) + " "
                + $"(of {eikthyr.m_startEffects?.m_effectPrefabs?.Length ?? 0} effects)");
            if (kept.Count > 0)
            {
                SE_Kong.PowerEffects = new EffectList { m_effectPrefabs = kept.ToArray() };
            }
        }

        /// <summary>
        /// Swallows any exception from the step and logs it with the step's label. The caller goes
        /// on with the next step.
        /// </summary>
        private void Try(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogError($"Failed to add {what}: {e}");
            }
        }

        /// <summary>
        /// Builds a plain SE_Stats debuff. The message, tooltip and start texts are localization
        /// tokens derived from the token. Regen multipliers are clamped at 0, so a 120 percent
        /// penalty gives 1 - 1.2 = -0.2, which becomes 0. The speed value is not clamped.
        /// </summary>
        private StatusEffect AddDebuff(string name, string token, string icon, float duration,
            float staminaRegen, float healthRegen, float speed)
        {
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = name;
            effect.m_name = "$" + token;
            effect.m_tooltip = effect.m_name + "_tooltip";
            effect.m_category = StatusCategory;
            effect.m_icon = Icons.Get(icon);
            effect.m_ttl = duration;
            effect.m_startMessageType = MessageHud.MessageType.Center;
            effect.m_startMessage = effect.m_name + "_start";
            effect.m_staminaRegenMultiplier = Mathf.Max(0f, staminaRegen);
            effect.m_healthRegenMultiplier = Mathf.Max(0f, healthRegen);
            effect.m_speedModifier = speed;

            // With fixReference false, Jotunn does not try to resolve mock references on this
            // effect, which is built fully in code.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, fixReference: false));
            return effect;
        }

        /// <summary>
        /// Clones the first base prefab that exists, so Skyr uses MeadTasty, or MeadStaminaMinor if
        /// that is missing. The base's consume effect supplies the visual start and stop effects. A
        /// drink whose bases are all missing is logged and skipped.
        /// </summary>
        private void AddDrink(Drink drink)
        {
            string basePrefab = drink.BasePrefabs.FirstOrDefault(n =>
                PrefabManager.Instance.GetPrefab(n) != null);
            if (basePrefab == null)
            {
                Logger.LogError($"None of the base prefabs ({string.Join(", ", drink.BasePrefabs)}) exist, "
                    + drink.PrefabName + " not added.");
                return;
            }

            Sprite icon = Icons.Get(drink.Key.ToLowerInvariant());
            StatusEffect baseEffect = PrefabManager.Instance.GetPrefab(basePrefab)
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;

            SE_Kong effect = CreateEffect(drink, icon, baseEffect);
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, fixReference: false));
            // Stored under the drink's key, which is what AddContent looks up for the tap.
            _effects[drink.Key] = effect;

            ItemConfig config = new ItemConfig
            {
                Name = "$item_" + drink.Token,
                Description = "$item_" + drink.Token + "_desc",
                Icon = icon,
                Weight = drink.Weight,
                StackSize = drink.StackSize
            };
            // A fermented drink gets no recipe of its own. Its ingredients go to the fermenter
            // base item built in AddFermenterBase, and the fermenter turns that base into the
            // drink. Craft amounts below 1 are raised to 1.
            if (!drink.Fermented)
            {
                config.CraftingStation = CraftingStations.GetInternalName(drink.CraftingStation);
                config.Amount = Mathf.Max(1, drink.Amount);
                config.Requirements = ParseRequirements(drink.PrefabName, drink.Ingredients);
            }

            CustomItem item = new CustomItem(drink.PrefabName, basePrefab, config);
            // Replaces the consume effect inherited from the clone source, so drinking applies the
            // new SE_Kong.
            item.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = effect;
            // The drink's ModelScale is applied here only when custom models are off, for example
            // 1.8 for XXL.
            if (!_customModels)
            {
                item.ItemPrefab.transform.localScale *= drink.ModelScale;
            }
            Dress(item, drink.Model, drink.Texture, drink.Metallic, drink.Smoothness, drink.Glow, icon);

            ItemManager.Instance.AddItem(item);
            // Registers the item's localized name, the same value EmptyFor is queried with.
            if (drink.ReturnsEmpty)
            {
                ReturnsEmpty.Add(config.Name);
            }

            if (drink.Fermented)
            {
                AddFermenterBase(drink);
            }

            Logger.LogInfo($"Added {drink.PrefabName} (cloned from {basePrefab}).");
        }

        /// <summary>
        /// Turns the drink's percentage settings into status effect values. StaminaRegenBonus 50
        /// gives a multiplier of 1.5. SpeedBonus 10 gives +0.1. RunStaminaReduction 25 gives a
        /// drain modifier of -0.25. A drink causes the crash only if it is flagged and the crash
        /// debuff was created. Such a drink shows no stop message.
        /// </summary>
        private SE_Kong CreateEffect(Drink drink, Sprite icon, StatusEffect baseEffect)
        {
            SE_Kong effect = ScriptableObject.CreateInstance<SE_Kong>();
            bool causesCrash = drink.CausesCrash && SE_Kong.Crash != null;
            effect.CausesCrash = causesCrash;
            effect.name = "SE_" + drink.PrefabName;
            effect.m_name = "$se_" + drink.Token;
            effect.m_tooltip = "$se_" + drink.Token + "_tooltip";
            effect.m_category = StatusCategory;
            effect.m_icon = icon;
            effect.m_ttl = drink.Duration;
            effect.m_startMessageType = MessageHud.MessageType.Center;
            effect.m_startMessage = "$se_" + drink.Token + "_start";
            if (!causesCrash)
            {
                effect.m_stopMessageType = MessageHud.MessageType.TopLeft;
                effect.m_stopMessage = "$se_kong_stop";
            }

            effect.m_staminaUpFront = drink.InstantStamina;
            effect.m_eitrUpFront = drink.InstantEitr;
            // Heals HealOverTime in total over 10 seconds, in 1 second ticks. MetBombe's 50 is
            // spread across those ten ticks.
            if (drink.HealOverTime > 0f)
            {
                effect.m_healthOverTime = drink.HealOverTime;
                effect.m_healthOverTimeDuration = 10f;
                effect.m_healthOverTimeInterval = 1f;
            }

            effect.m_staminaRegenMultiplier = 1f + drink.StaminaRegenBonus / 100f;
            effect.m_healthRegenMultiplier = 1f + drink.HealthRegenBonus / 100f;
            effect.m_eitrRegenMultiplier = 1f + drink.EitrRegenBonus / 100f;
            effect.m_speedModifier = drink.SpeedBonus / 100f;
            effect.m_runStaminaDrainModifier = -drink.RunStaminaReduction / 100f;
            effect.m_jumpStaminaUseModifier = -drink.JumpStaminaReduction / 100f;
            effect.m_addMaxCarryWeight = drink.CarryWeightBonus;

            // Only modifiers that differ from Normal are added. XXL ends up with one Fire entry,
            // and most drinks have an empty list.
            List<HitData.DamageModPair> mods = new List<HitData.DamageModPair>();
            AddResistance(mods, HitData.DamageType.Fire, drink.FireResistance);
            AddResistance(mods, HitData.DamageType.Frost, drink.FrostResistance);
            AddResistance(mods, HitData.DamageType.Poison, drink.PoisonResistance);
            effect.m_mods = mods;

            // Without a base effect, the drink has no start or stop effects and the shout is never
            // attempted. The shout clip is loaded once, on the first such drink, and never on a
            // headless server.
            if (baseEffect != null)
            {
                if (_shout && !_shoutLoaded && !Jotunn.Managers.GUIManager.IsHeadless())
                {
                    _shoutLoaded = true;
                    Try("the shout", () =>
                    {
                        AudioClip clip = LoadShout();
                        if (clip != null)
                        {
                            _shoutSfx = Sounds.CreateSfx("sfx_kong_dk", clip, baseEffect.m_startEffects,
                                _shoutVolume, 0.35f);
                        }
                    });
                }
                // Only drinks with Shout set get the shout added. Skyr and MetBombe set it false,
                // so they keep the base start effects unchanged.
                effect.m_startEffects = _shout && drink.Shout
                    ? Sounds.With(baseEffect.m_startEffects, _shoutSfx) : baseEffect.m_startEffects;
                effect.m_stopEffects = baseEffect.m_stopEffects;
            }
            return effect;
        }

        /// <summary>
        /// An empty setting, a missing file or a read error all return null after a log line. A
        /// clip that loads is passed through Sounds.Normalize with the configured boost.
        /// </summary>
        private AudioClip LoadShout()
        {
            string path = string.IsNullOrEmpty(_shoutFile) ? null
                : Path.IsPathRooted(_shoutFile) ? _shoutFile : Path.Combine(Paths.ConfigPath, _shoutFile);
            if (path != null && File.Exists(path))
            {
                try
                {
                    AudioClip clip = Sounds.LoadWavFile(path);
                    Logger.LogInfo($"Using your shout from {path} (boost x{_shoutBoost}).");
                    return Sounds.Normalize(clip, _shoutBoost);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Could not read {path}: " + e.Message);
                    return null;
                }
            }
            Logger.LogInfo($"No shout file at {path}, so no \"D K!\". The mod ships none.");
            return null;
        }

        /// <summary>
        /// A Normal modifier would change nothing, so it is not added to the list.
        /// </summary>
        private static void AddResistance(List<HitData.DamageModPair> mods, HitData.DamageType type,
            HitData.DamageModifier modifier)
        {
            if (modifier != HitData.DamageModifier.Normal)
            {
                mods.Add(new HitData.DamageModPair { m_type = type, m_modifier = modifier });
            }
        }

        /// <summary>
        /// Adds the fermenter input for a fermented drink. The input is cloned from FermenterBase,
        /// uses the drink's recipe and gets a barrel look. A conversion then turns it into the
        /// drink. MetBombe yields 6 per fermenter batch, and yields below 1 are raised to 1.
        /// </summary>
        private void AddFermenterBase(Drink drink)
        {
            ItemConfig baseConfig = new ItemConfig
            {
                Name = "$item_" + drink.Token + "_base",
                Description = "$item_" + drink.Token + "_base_desc",
                Icon = Icons.Get(drink.Key.ToLowerInvariant() + "_base"),
                CraftingStation = CraftingStations.GetInternalName(drink.CraftingStation),
                Amount = Mathf.Max(1, drink.Amount),
                Requirements = ParseRequirements(drink.BasePrefabName, drink.Ingredients)
            };
            CustomItem baseItem = new CustomItem(drink.BasePrefabName, drink.FermenterBase, baseConfig);
            Dress(baseItem, "barrel", "tex_barrel", 0f, 0.25f, null, baseConfig.Icon);
            ItemManager.Instance.AddItem(baseItem);

            ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
            {
                FromItem = drink.BasePrefabName,
                ToItem = drink.PrefabName,
                ProducedItems = Mathf.Max(1, drink.FermenterYield)
            }));
        }

        /// <summary>
        /// Cloned from MeadStaminaMinor, then made a material with no consume effect and zero
        /// health, stamina and eitr, so only its look and stack data remain useful.
        /// </summary>
        private void AddEmpty()
        {
            ItemConfig config = new ItemConfig
            {
                Name = "$item_kong_empty",
                Description = "$item_kong_empty_desc",
                Icon = Icons.Get("empty"),
                Weight = 0.1f,
                StackSize = 50
            };
            CustomItem item = new CustomItem(EmptyPrefab, "MeadStaminaMinor", config);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
            shared.m_consumeStatusEffect = null;
            shared.m_food = shared.m_foodStamina = shared.m_foodEitr = 0f;
            Dress(item, "can", "tex_empty", 0.6f, 0.5f, null, config.Icon);
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// Cloned from QueensJam and kept as a consumable, but with no status effect. Its food
        /// values come entirely from the skyr cup settings.
        /// </summary>
        private void AddSkyrCup()
        {
            ItemConfig config = new ItemConfig
            {
                Name = "$item_kong_skyrcup",
                Description = "$item_kong_skyrcup_desc",
                Icon = Icons.Get("skyrcup"),
                CraftingStation = CraftingStations.GetInternalName(_skyrCup.CraftingStation),
                Amount = Mathf.Max(1, _skyrCup.Amount),
                Requirements = ParseRequirements("KongSkyrCup", _skyrCup.Ingredients),
                StackSize = 10
            };
            CustomItem item = new CustomItem("KongSkyrCup", "QueensJam", config);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            shared.m_consumeStatusEffect = null;
            shared.m_food = _skyrCup.Health;
            shared.m_foodStamina = _skyrCup.Stamina;
            shared.m_foodEitr = _skyrCup.Eitr;
            shared.m_foodBurnTime = _skyrCup.Duration;
            shared.m_foodRegen = _skyrCup.Regen;
            Dress(item, "cup", "tex_skyrcup", 0f, 0.3f, null, config.Icon);

            ItemManager.Instance.AddItem(item);
            Logger.LogInfo("Added KongSkyrCup (cloned from QueensJam).");
        }

        /// <summary>
        /// Parses "Name:Amount" pairs separated by commas. "Honey:2,Raspberry:3" gives Honey x2 and
        /// Raspberry x3. Empty names are skipped. A missing amount gives 1, and a non-numeric
        /// amount is logged and becomes 1. Amounts below 1 are raised to 1. An unknown prefab name
        /// is only logged and still added to the recipe.
        /// </summary>
        private RequirementConfig[] ParseRequirements(string owner, string value)
        {
            List<RequirementConfig> requirements = new List<RequirementConfig>();
            foreach (string entry in value.Split(','))
            {
                string[] parts = entry.Split(':');
                string name = parts[0].Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                int amount = 1;
                if (parts.Length > 1 && !int.TryParse(parts[1].Trim(), out amount))
                {
                    Logger.LogWarning($"Invalid amount in ingredient '{entry}', using 1.");
                    amount = 1;
                }
                if (PrefabManager.Instance.GetPrefab(name) == null)
                {
                    Logger.LogWarning($"{owner}: ingredient '{name}' was not found, check the prefab name.");
                }
                // Each requirement has 0 extra per upgrade level, and its materials are
                // recoverable on deconstruction.
                requirements.Add(new RequirementConfig(name, Mathf.Max(1, amount), 0, recover: true));
            }
            return requirements.ToArray();
        }
    }
}
