/*
 * Checks the plugin end to end once World has loaded it: the config file it wrote, the drinks,
 * foods, pieces and conversion it registered, and what happens when the test player drinks,
 * sleeps, or uses the fridge, the deposit machine or the tap. Tests that need a clean player call
 * Fresh and keep the player it returns, and Game.Step moves time forward so that timed effects can
 * start or run out. Every expected value is written into the assertions, so changing a default in
 * the plugin means changing the matching assertion here.
 */
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using static KongStrong.Tests.World;
using Object = UnityEngine.Object;

namespace KongStrong.Tests;

/// <summary>One test for each job of the plugin, through the game as the start joins it.</summary>
public class JobTests
{
	/// <summary>
	/// Counts by the item's name token, such as $item_kong_empty, not by its prefab name, so
	/// callers pass m_name tokens.
	/// </summary>
	private static int Count(string token) => LocalPlayer.GetInventory().CountItems(token);

	[Fact]
	public void Loading_binds_every_setting_migrates_old_defaults_and_patches()
	{
		// Reads the config that loading wrote under the test folder; each section in the list must
		// appear as a bracketed header.
		var cfg = File.ReadAllText(Path.Combine(Folder, "BepInEx", "config", "synolin.kongstrong.cfg"));
		foreach (var section in new[] { "SugarFree", "Classic", "Skyr", "XXL", "Frost", "Toxic", "Eitr", "MetBombe", "SkyrCup", "Fridge",
			"CanPyramid", "DepositMachine", "Tap", "General", "SugarCrash", "CaffeineTolerance", "HeartRacing", "Sound", "Debug" })
		{
			Assert.Contains($"[{section}]", cfg);
		}
		// These exact lines must be in the written file; the drinks test below expects the same
		// ingredient string in the SugarFree recipe.
		Assert.Contains("Ingredients = Blueberries:3,Thistle:1,MushroomYellow:1", cfg);
		Assert.Contains("Shout = true", cfg);
		Assert.Equal("piece_cauldron", Item("KongStrongSugarFree").Config.CraftingStation);
		Assert.Equal("Honey:4,Vineberry:6", Costs(Item("KongStrongXXL").Config.Requirements));
		Assert.Equal(55f, Item("KongSkyrCup").ItemDrop.m_itemData.m_shared.m_food);
		// The owners of the patches on Player.ConsumeItem must include the plugin's GUID, which
		// shows the patch was applied at load; nameof only supplies the method name.
		Assert.Contains(KongStrongPlugin.PluginGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), nameof(LocalPlayer.ConsumeItem))).Owners);
	}

	[Fact]
	public void Drinks_are_cloned_items_with_recipe_effect_and_model()
	{
		// Each drink must be registered in ObjectDB under its prefab name.
		foreach (var name in new[] { "KongStrongSugarFree", "KongStrongClassic", "KongSkyrEnergy", "KongStrongXXL", "KongStrongFrost", "KongStrongToxic", "KongStrongEitr", "KongMetBombe" })
		{
			Assert.NotNull(ObjectDB.instance.GetItemPrefab(name));
		}
		var sugar = Item("KongStrongSugarFree");
		var shared = sugar.ItemDrop.m_itemData.m_shared;
		Assert.Equal(("$item_kong_sugarfree", 0.5f, 20), (shared.m_name, shared.m_weight, shared.m_maxStackSize));
		Assert.Same(Icons.Get("sugarfree"), shared.m_icons.Single());
		Assert.Equal((2, "Blueberries:3,Thistle:1,MushroomYellow:1"), (sugar.Config.Amount, Costs(sugar.Config.Requirements)));
		var effect = (SE_Kong)shared.m_consumeStatusEffect;
		// The status effect's duration, up-front stamina, regen multiplier, speed modifier and run
		// drain modifier, compared in one tuple.
		Assert.Equal((300f, 40f, 1.5f, 0.1f, -0.25f), (effect.m_ttl, effect.m_staminaUpFront, effect.m_staminaRegenMultiplier, effect.m_speedModifier, effect.m_runStaminaDrainModifier));
		var model = sugar.ItemPrefab.GetComponentInChildren<MeshRenderer>();
		Assert.Equal(("kong_can", "tex_can_sugarfree"), (model.GetComponent<MeshFilter>().sharedMesh.name, model.sharedMaterial.mainTexture.name));
		// SugarFree never sets _EmissionColor, so the stub's GetColor gives the default color,
		// while Frost stores a light blue.
		Assert.Equal(default, model.sharedMaterial.GetColor("_EmissionColor"));
		Assert.Equal(new Color(0.6f, 0.85f, 1f), Item("KongStrongFrost").ItemPrefab.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"));

		var xxl = Item("KongStrongXXL").ItemDrop.m_itemData.m_shared;
		Assert.Equal((19f, 1), (xxl.m_weight, xxl.m_maxStackSize));
		// XXL's effect must carry exactly one Resistant modifier, and that modifier must be for
		// fire damage.
		Assert.Equal(HitData.DamageType.Fire, ((SE_Kong)xxl.m_consumeStatusEffect).m_mods.Single(m => m.m_modifier == HitData.DamageModifier.Resistant).m_type);
		Assert.Contains("Added KongSkyrEnergy (cloned from MeadTasty).", Log);
		// The vanilla mead that drinks are cloned from must keep its own name and mesh, so cloning
		// may not change the source prefab.
		var vanilla = Prefab("MeadStaminaMinor");
		Assert.Equal(("$item_meadstaminaminor", "MeadStaminaMinor_model"), (vanilla.GetComponent<ItemDrop>().m_itemData.m_shared.m_name, vanilla.GetComponentInChildren<MeshFilter>().sharedMesh.name));
	}

	[Fact]
	public void MetBombe_base_is_crafted_and_ferments_into_six()
	{
		var baseItem = Item("KongMetBombeBase");
		Assert.Equal(("$item_kong_metbombe_base", "piece_cauldron", 1), (baseItem.ItemDrop.m_itemData.m_shared.m_name, baseItem.Config.CraftingStation, baseItem.Config.Amount));
		Assert.Equal("Honey:5,KongStrongSugarFree:2,Raspberry:5", Costs(baseItem.Config.Requirements));
		Assert.Empty(Item("KongMetBombe").Config.Requirements);
		// Single requires exactly one registered conversion, so adding another conversion breaks
		// this line.
		var conversion = ItemManager.Instance.ItemConversions.Single().Config;
		Assert.Equal(("KongMetBombeBase", "KongMetBombe", 6), (conversion.FromItem, conversion.ToItem, conversion.ProducedItems));
	}

	[Fact]
	public void Skyr_cup_is_a_food_with_the_configured_values()
	{
		Fresh();
		var shared = Item("KongSkyrCup").ItemDrop.m_itemData.m_shared;
		Assert.Equal((55f, 20f, 0f, 1800f, 3f), (shared.m_food, shared.m_foodStamina, shared.m_foodEitr, shared.m_foodBurnTime, shared.m_foodRegen));
		Assert.Equal((ItemDrop.ItemData.ItemType.Consumable, "piece_cauldron"), (shared.m_itemType, Item("KongSkyrCup").Config.CraftingStation));
		Assert.Null(shared.m_consumeStatusEffect);
		Assert.True(Drink("KongSkyrCup"));
		// Eating the cup must add its shared item data to the player's foods.
		Assert.Contains(shared, LocalPlayer.m_foods);
	}

	[Fact]
	public void Drinking_leaves_an_empty_or_drops_it_when_full()
	{
		var player = Fresh();
		Assert.True(Drink("KongStrongSugarFree"));
		// A SugarFree leaves one empty in the inventory; the XXL below leaves none.
		Assert.Equal(1, Count("$item_kong_empty"));
		Fresh();
		Assert.True(Drink("KongStrongXXL"));
		Assert.Equal(0, Count("$item_kong_empty"));

		Fresh();
		var can = Give("KongStrongSugarFree", 2);
		// The 31 full stacks of wood plus the slot held by the two cans fill the inventory, and
		// after one can is drunk the other still holds that slot.
		Give("Wood", 31 * 50);
		Assert.True(player.ConsumeItem(player.GetInventory(), can));
		Assert.Equal(0, Count("$item_kong_empty"));
		// With no room left the empty is dropped, so the newest ItemDrop must be the spawned empty
		// at the player's drop point.
		var dropped = ItemDrop.s_instances.Last();
		Assert.Equal(("KongLeergut(Clone)", new Vector3(0, 1, 0.5f)), (dropped.name, dropped.transform.position));
	}

	[Fact]
	public void Drinks_in_a_row_are_weaker_and_the_third_races_the_heart()
	{
		var player = Fresh();
		// The effect is removed by this hash after each drink so that the next drink can be
		// consumed at all, since a running drink refuses another.
		var hash = "SE_KongStrongSugarFree".GetStableHashCode();
		var strength = new List<float>();
		for (var i = 0; i < 3; i++)
		{
			Assert.True(Drink("KongStrongSugarFree"));
			strength.Add(Running<SE_Kong>("SE_KongStrongSugarFree").m_staminaUpFront);
			// Heart racing must start on the third drink only, when i is 2.
			Assert.Equal(i == 2, Running<StatusEffect>("SE_KongHeartRacing") != null);
			player.GetSEMan().RemoveStatusEffect(hash);
		}
		// Each drink inside the window halves the stamina up front: 40, then 20, then 10; the
		// tolerance message appears for the second and third.
		Assert.Equal([40f, 20f, 10f], strength);
		Assert.Equal(2, player.m_messages.Count(m => m == Text("$msg_kong_tolerance")));
	}

	[Fact]
	public void Classic_that_runs_out_crashes_and_one_removed_early_does_not()
	{
		var player = Fresh();
		Drink("KongStrongClassic");
		// 181 seconds let the Classic's effect run out by itself, which must start the sugar
		// crash.
		Game.Step(181f);
		Assert.NotNull(Running<StatusEffect>("SE_KongSugarCrash"));

		Fresh();
		Drink("KongStrongClassic");
		// Removing the effect early must not count as running out, so no crash follows.
		player.GetSEMan().RemoveStatusEffect("SE_KongStrongClassic".GetStableHashCode());
		Game.Step(1f);
		Assert.Null(Running<StatusEffect>("SE_KongSugarCrash"));
	}

	[Fact]
	public void A_current_bed_refuses_sleep_at_night_while_a_drink_runs()
	{
		var player = Fresh();
		var bed = new GameObject("bed").AddComponent<Bed>();
		// 0.9 of the day counts as night for the bed.
		EnvMan.DayFraction = 0.9f;
		Drink("KongStrongSugarFree");
		// The first use claims the bed and makes it current; only then does a second plain use get
		// refused with the too-awake message.
		Assert.True(bed.Interact(player, false, false));
		Assert.True(bed.IsCurrent());
		Assert.False(bed.Interact(player, false, false));
		Assert.Equal(Text("$msg_kong_tooawake"), player.m_messages.Last());
		// A use with hold set still returns true while the drink runs.
		Assert.True(bed.Interact(player, true, false));

		player.GetSEMan().RemoveStatusEffect("SE_KongStrongSugarFree".GetStableHashCode());
		Assert.True(bed.Interact(player, false, false));
	}

	[Fact]
	public void Drinking_raises_the_arms_and_holds_back_the_power_once()
	{
		var player = Fresh();
		// The triggers are cleared first so that only the triggers caused by drinking are counted.
		var triggers = player.GetComponent<ZSyncAnimation>().m_triggers;
		triggers.Clear();
		Drink("KongStrongSugarFree");
		Game.Step(0.4f);
		// At 0.4 seconds no trigger has fired yet; by 0.6 seconds the gpower animation has fired
		// exactly once.
		Assert.Empty(triggers);
		Game.Step(0.2f);
		Assert.Equal(["gpower"], triggers);
		// The first activation of the guardian power is held back and the second goes through.
		Assert.False(player.ActivateGuardianPower());
		Assert.True(player.ActivateGuardianPower());

		Assert.Equal("kong_vfx_gp_eikthyr", SE_Kong.PowerEffects.m_effectPrefabs.Single().m_prefab.name);
		// The copied power effect must carry no sound, while the game's own GP_Eikthyr effect must
		// keep its sound, so the copy leaves the original untouched.
		Assert.Null(SE_Kong.PowerEffects.m_effectPrefabs[0].m_prefab.GetComponentInChildren<ZSFX>(true));
		Assert.NotNull(PrefabManager.Cache.GetPrefab<StatusEffect>("GP_Eikthyr").m_startEffects.m_effectPrefabs[1].m_prefab.GetComponentInChildren<ZSFX>(true));

		Fresh();
		Drink("KongStrongSugarFree");
		Game.Step(0.6f);
		// Adding 3.1 more seconds lets the hold-back lapse, so the first activation goes through.
		Game.Step(3.1f);
		Assert.True(player.ActivateGuardianPower());
	}

	[Fact]
	public void The_users_wav_is_normalized_and_shouted_by_the_drinks_that_shout()
	{
		var start = ((SE_Kong)Item("KongStrongSugarFree").ItemDrop.m_itemData.m_shared.m_consumeStatusEffect).m_startEffects.m_effectPrefabs;
		// The shout is the last start effect of SugarFree.
		var shout = start.Last().m_prefab.GetComponent<ZSFX>();
		Assert.Equal(("sfx_kong_dk", 1f, 0.35f), (shout.name, shout.m_minVol, shout.m_minDelay));
		var samples = new float[3];
		shout.m_audioClips.Single().GetData(samples, 0);
		// Reads the clip's first three samples; after normalizing, their largest absolute value
		// must be 0.98 to three decimals.
		Assert.Equal(0.98f, samples.Max(Math.Abs), 3);
		Assert.Equal(3, start.Length);

		var skyr = ((SE_Kong)Item("KongSkyrEnergy").ItemDrop.m_itemData.m_shared.m_consumeStatusEffect).m_startEffects.m_effectPrefabs;
		Assert.DoesNotContain(skyr, e => e.m_prefab.name == "sfx_kong_dk");
		// The vanilla mead's status effect must keep its two start effects, so adding the shout
		// does not leak into the original.
		Assert.Equal(2, ObjectDB.instance.GetStatusEffect("Potion_MeadStaminaMinor".GetStableHashCode()).m_startEffects.m_effectPrefabs.Length);
	}

	[Fact]
	public void The_fridge_is_a_four_by_four_container_whose_open_door_shows_in_use()
	{
		var player = Fresh();
		var container = Object.Instantiate(Prefab("piece_kong_fridge")).GetComponent<Container>();
		Assert.Equal(("door_open", "door_closed"), (container.m_open.name, container.m_closed.name));
		// A new fridge shows the closed door; opening it swaps the doors, and SetInUse(false)
		// swaps them back.
		Assert.Equal((false, true), (container.m_open.activeSelf, container.m_closed.activeSelf));
		Assert.True(container.Interact(player, false, false));
		Assert.Equal((true, false), (container.m_open.activeSelf, container.m_closed.activeSelf));
		container.SetInUse(false);
		Assert.Equal((false, true), (container.m_open.activeSelf, container.m_closed.activeSelf));
		// 16 stacks of 50 wood fit and one more piece does not, which shows the four by four size.
		Assert.True(container.GetInventory().CanAddItem(Prefab("Wood"), 16 * 50));
		Assert.False(container.GetInventory().CanAddItem(Prefab("Wood"), 16 * 50 + 1));
	}

	[Fact]
	public void The_can_pyramid_has_four_rows_a_collider_and_comfort()
	{
		var piece = Piece("piece_kong_pyramid");
		var model = piece.PiecePrefab.transform.Find("New");
		// The rows hold 4, 3, 2 and 1 cans of 330 vertices each, in that order.
		Assert.Equal([4 * 330, 3 * 330, 2 * 330, 330], model.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh.vertexCount));
		Assert.NotNull(model.GetComponent<BoxCollider>());
		// The pyramid has no LOD group, no container and no snow floor.
		Assert.Null(model.GetComponent<LODGroup>());
		Assert.Null(piece.PiecePrefab.GetComponent<Container>());
		Assert.Null(piece.PiecePrefab.transform.Find("floor_2x2_snow"));
		Assert.Equal((1, null), (piece.Piece.m_comfort, piece.Config.CraftingStation));
		Assert.Equal("KongLeergut:10", Costs(piece.Config.Requirements));
		// The only resource must be the same ItemDrop as the registered empty item.
		Assert.Same(Item("KongLeergut").ItemDrop, piece.Piece.m_resources.Single().m_resItem);
	}

	[Fact]
	public void The_deposit_machine_trades_all_empties_for_coins()
	{
		var player = Fresh();
		var machine = Object.Instantiate(Prefab("piece_kong_automat")).GetComponent<KongDepositMachine>();
		Give("KongLeergut", 3);
		// Three empties at one coin each must show in the hover text.
		Assert.Contains("(3 × 1 Coins)", machine.GetHoverText());
		Assert.True(machine.Interact(player, false, false));
		Assert.Equal((0, 3), (Count("$item_kong_empty"), Count("$item_coins")));
		// The deposit message is filled with 3 and 3.
		Assert.Equal(string.Format(Text("$msg_kong_deposit"), 3, 3), player.m_messages.Last());
	}

	[Fact]
	public void The_tap_pours_its_servings_and_an_xxl_refills_it()
	{
		var player = Fresh();
		var tap = Object.Instantiate(Prefab("piece_kong_tap")).GetComponent<KongTap>();
		// A new tap starts with 2 of 2 servings.
		Assert.Contains("(2/2)", tap.GetHoverText());
		for (var i = 0; i < 2; i++)
		{
			Assert.True(tap.Interact(player, false, false));
			Assert.NotNull(Running<SE_Kong>("SE_KongStrongSugarFree"));
			player.GetSEMan().RemoveStatusEffect("SE_KongStrongSugarFree".GetStableHashCode());
		}
		// The third pour finds the tap empty and shows the empty-tap message.
		Assert.False(tap.Interact(player, false, false));
		Assert.Equal(Text("$msg_kong_tapempty"), player.m_messages.Last());

		// Using an XXL refills the tap to 2 of 2 and uses up the can.
		Assert.True(tap.UseItem(player, Give("KongStrongXXL")));
		Assert.Equal(0, Count("$item_kong_xxl"));
		Assert.Contains("(2/2)", tap.GetHoverText());
		// The first resource is not given back when the tap is removed; the second is.
		Assert.Equal([false, true], Piece("piece_kong_tap").Piece.m_resources.Select(r => r.m_recover));
	}

	[Fact]
	public void Every_token_reads_as_english_with_the_configured_values()
	{
		// Collects the name, description, tooltip and message tokens of every item, status effect
		// and piece, plus the fixed message tokens.
		var tokens = ItemManager.Instance.Items.SelectMany(i => new[] { i.ItemDrop.m_itemData.m_shared.m_name, i.ItemDrop.m_itemData.m_shared.m_description })
			.Concat(ItemManager.Instance.StatusEffects.Select(e => e.StatusEffect).SelectMany(e => new[] { e.m_name, e.m_tooltip, e.m_startMessage, e.m_stopMessage }))
			.Concat(PieceManager.Instance.Pieces.SelectMany(p => new[] { p.Piece.m_name, p.Piece.m_description }))
			.Concat(["$piece_kong_automat_use", "$piece_kong_tap_use", "$piece_kong_tap_refill", "$msg_kong_noempties", "$msg_kong_tapempty",
				"$msg_kong_refilled", "$msg_kong_tooawake", "$msg_kong_tolerance", "$se_kong_stop"]);
		// After Text, no token may still contain a $.
		Assert.All(tokens, token => Assert.DoesNotContain("$", Text(token)));
		// These checks need the configured numbers to be written into the texts.
		Assert.Contains("1.5 min", Text("$item_kong_frost_desc"));
		Assert.Contains("55", Text("$item_kong_skyrcup_desc"));
		Assert.Contains("+80", Text("$se_kong_classic_tooltip"));
		// The pattern needs both format arguments, 3 before 4.
		Assert.Matches("3.*4", string.Format(Text("$msg_kong_deposit"), 3, 4));
	}

	[Fact]
	public void The_debug_dump_logs_prefabs_and_writes_their_icons()
	{
		var folder = Path.Combine(Folder, "BepInEx", "cache", "KongStrongDump");
		var icon = new Texture2D(1, 1);
		// Decodes the dumped icon with the stub's LoadImage, which needs a valid PNG to return
		// true.
		Assert.True(icon.LoadImage(File.ReadAllBytes(Path.Combine(folder, "MeadStaminaMinor.png"))));
		Assert.Equal((32, 32), (icon.width, icon.height));
		Assert.True(File.Exists(Path.Combine(folder, "piece_chest_wood.png")));
		// A prefab without an icon is logged as none, and a prefab that is missing is logged as
		// NOT FOUND.
		Assert.Contains("=== ICON MeadFrostResist: none", Log);
		Assert.Contains(Log, l => l.StartsWith("=== DUMP piece_chest_wood") && l.Contains("- Container name=$piece_chestwooden size=5x2"));
		Assert.Contains(Log, l => l.StartsWith("=== DUMP piece_chest NOT FOUND"));
	}

	[Fact]
	public void Without_custom_models_the_drinks_look_vanilla_and_xxl_is_scaled()
	{
		// Isolated loads the plugin with CustomModels off and returns the stubs assembly along
		// with the items; their types come from that assembly, so MeshFilter is looked up there
		// and GetComponentInChildren is called through reflection and dynamic.
		var (stubs, items) = Isolated("[General]\nCustomModels = false\n");
		var filter = stubs.GetType("UnityEngine.MeshFilter");
		var looks = new Dictionary<string, (float, string)>();
		foreach (var item in items)
		{
			object prefab = item.ItemPrefab;
			// Passing true also finds meshes on inactive children.
			dynamic mesh = prefab.GetType().GetMethod("GetComponentInChildren").MakeGenericMethod(filter).Invoke(prefab, [true]);
			looks[(string)item.ItemPrefab.name] = ((float)item.ItemPrefab.transform.localScale.x, (string)mesh.sharedMesh.name);
		}
		// The XXL is scaled by 1.8 and uses the medium mead's mesh, while SugarFree keeps scale 1
		// and the minor mead's mesh.
		Assert.Equal((1.8f, "MeadStaminaMedium_model"), looks["KongStrongXXL"]);
		Assert.Equal((1f, "MeadStaminaMinor_model"), looks["KongStrongSugarFree"]);
	}
}
