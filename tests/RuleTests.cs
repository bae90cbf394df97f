/*
 * Tests the ingredient parsing, the WAV loading and normalizing, the drink counting, the mesh
 * building, and the paths where the deposit machine and the tap refuse, using the same World
 * helpers as JobTests.
 */
using UnityEngine;
using Xunit;
using static KongStrong.Tests.World;
using Object = UnityEngine.Object;

namespace KongStrong.Tests;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void Ingredients_skip_empty_entries_default_to_one_and_warn_about_bad_ones()
	{
		var costs = Piece("piece_kong_fridge").Config.Requirements;
		// The fridge's ingredients become 'FreezeGland:x' giving 1, and Nothing stays in the list
		// even though no prefab has that name; each problem is only logged as a warning.
		Assert.Equal("FineWood:6,Bronze:1,FreezeGland:1,Nothing:2,Wood:1", Costs(costs));
		Assert.All(costs, r => Assert.True(r.Recover));
		Assert.Contains("Invalid amount in ingredient ' FreezeGland:x ', using 1.", Warnings);
		Assert.Contains("piece_kong_fridge: ingredient 'Nothing' was not found, check the prefab name.", Warnings);
	}

	[Fact]
	public void A_wav_that_is_not_16_bit_or_has_no_data_is_refused()
	{
		var path = Path.Combine(Folder, "broken.wav");
		File.WriteAllBytes(path, Wav(8, 0.5f, -0.5f));
		Assert.Throws<InvalidDataException>(() => Sounds.LoadWavFile(path));
		// The first 36 bytes end before the data chunk of a plain WAV header, so no samples can be
		// read.
		File.WriteAllBytes(path, Wav(16, 0.5f).Take(36).ToArray());
		Assert.Throws<InvalidDataException>(() => Sounds.LoadWavFile(path));
	}

	[Fact]
	public void Normalize_brings_the_peak_to_full_scale_and_boost_soft_limits_it()
	{
		float[] Normalized(float boost, params float[] samples)
		{
			var clip = AudioClip.Create("clip", samples.Length, 1, 22050, false);
			clip.SetData(samples, 0);
			Sounds.Normalize(clip, boost);
			clip.GetData(samples, 0);
			return samples;
		}

		// The peak 0.5 is scaled to 0.98 by a factor of 1.96, so -0.25 becomes -0.49.
		Assert.Equal([0.98f, -0.49f], Normalized(1f, 0.5f, -0.25f));
		var boosted = Normalized(2.5f, 0.5f, -0.25f);
		Assert.Equal(0.98f, boosted[0], 5);
		// With a boost of 2.5 the normalized -0.5 becomes -1.25, and tanh(-1.25)/tanh(2.5)·0.98 is
		// taken; the peak still ends at exactly 0.98.
		Assert.Equal(Math.Tanh(-1.25) / Math.Tanh(2.5) * 0.98, boosted[1], 5);
		// A peak this small is left unchanged.
		Assert.Equal([0.0005f], Normalized(2.5f, 0.0005f));
	}

	[Fact]
	public void Caffeine_counts_the_drinks_within_the_window_and_forgets_a_restarted_clock()
	{
		const float t = 1e6f;
		// With a 900 second window: 600 seconds later gives 2; at t+1400 the first drink, now 1400
		// seconds old, drops out, so the count stays 2; a time before the last one means the clock
		// restarted, so the count starts over at 1.
		Assert.Equal(1, Caffeine.Register(t, 900f));
		Assert.Equal(2, Caffeine.Register(t + 600f, 900f));
		Assert.Equal(2, Caffeine.Register(t + 1400f, 900f));
		Assert.Equal(1, Caffeine.Register(t + 100f, 900f));
	}

	[Fact]
	public void The_deposit_machine_refuses_without_empties_or_room_for_the_coins()
	{
		var player = Fresh();
		var machine = Object.Instantiate(Prefab("piece_kong_automat")).GetComponent<KongDepositMachine>();
		Assert.False(machine.Interact(player, false, false));
		Assert.Equal(Text("$msg_kong_noempties"), player.m_messages.Last());

		Give("KongLeergut", 2);
		// The filled inventory leaves no room for coins, so the machine refuses and both empties
		// stay.
		Give("Wood", 31 * 50);
		Assert.False(machine.Interact(player, false, false));
		Assert.Equal((Text("$inventory_full"), 2), (player.m_messages.Last(), player.GetInventory().CountItems("$item_kong_empty")));
	}

	[Fact]
	public void The_tap_keeps_its_serving_while_a_drink_runs_and_takes_only_an_xxl()
	{
		var player = Fresh();
		var tap = Object.Instantiate(Prefab("piece_kong_tap")).GetComponent<KongTap>();
		Drink("KongStrongClassic");
		// A running drink refuses the serving, and the tap still shows 2 of 2.
		Assert.False(tap.Interact(player, false, false));
		Assert.Equal(Text("$msg_cantconsume"), player.m_messages.Last());
		Assert.Contains("(2/2)", tap.GetHoverText());

		// Coins are refused and not taken.
		Assert.False(tap.UseItem(player, Give("Coins")));
		Assert.Equal(1, player.GetInventory().CountItems("$item_coins"));
	}

	[Fact]
	public void Lathe_closes_its_seam_and_Combine_moves_and_merges_the_parts()
	{
		var can = Models.Can();
		// 330 vertices form 10 rings of 33, and 9 bands × 32 quads × 6 indices give the triangle
		// list; vertices 33 and 65 are the first and last of one ring, so they must match.
		Assert.Equal((330, 9 * 32 * 6), (can.vertexCount, can.triangles.Length));
		Assert.Equal(can.vertices[33], can.vertices[65]);

		var row = Models.PyramidRow(0);
		Assert.Equal((4 * 330, 4 * can.triangles.Length), (row.vertexCount, row.triangles.Length));
		// The fourth can's indices are offset by 3 × 330.
		Assert.Equal(3 * 330 + can.triangles.Max(), row.triangles.Max());
		// The row must be centered on x.
		Assert.Equal(0f, row.bounds.center.x, 4);
		Assert.Equal(3 * 0.104f + 2 * 0.05f, row.bounds.size.x, 2);
	}
}
