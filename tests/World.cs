using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KongStrong.Tests;

/// <summary>
/// The game started once for the test process, with the plugin loaded as BepInEx does: Harmony
/// patches and the plugin's statics are process-wide. The config file is written beforehand with
/// old shipped defaults, a user's choice, edits and a broken ingredient list; a WAV lies beside it.
/// </summary>
public static class World
{
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "kongstrong-" + Guid.NewGuid().ToString("N"));
	public static readonly List<string> Warnings = new();
	public static readonly List<string> Log = new();
	public static readonly Player LocalPlayer;

	public const string Config = """
		[SugarFree]
		Ingredients = Honey:1,Raspberry:3
		CraftingStation = Workbench
		[XXL]
		Ingredients = Honey:4,Vineberry:6
		[Frost]
		DurationSeconds = 90
		[SkyrCup]
		Health = 55
		[Fridge]
		Ingredients = FineWood:6,,Bronze, FreezeGland:x ,Nothing:2,Wood:0
		[Tap]
		Servings = 2
		[Sound]
		Shout = false
		[Debug]
		DumpPrefabs = true
		""";

	static World()
	{
		Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config", "KongStrong"));
		File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", "synolin.kongstrong.cfg"), Config);
		File.WriteAllBytes(Path.Combine(Folder, "BepInEx", "config", "KongStrong", "shout.wav"), Wav(16, 0.25f, -0.125f, 0.05f));
		ManualLogSource.LogWritten += (level, message) => (level == "Warning" ? Warnings : Log).Add(message);
		LocalPlayer = Game.Start(Folder);
		Chainloader.LoadPlugins(typeof(KongStrongPlugin).Assembly);
		PrefabManager.InvokeOnVanillaPrefabsAvailable();
	}

	/// <summary>Nothing running, the tolerance window over, an empty inventory, day time.</summary>
	public static Player Fresh()
	{
		foreach (var effect in LocalPlayer.GetSEMan().GetStatusEffects().ToList())
		{
			LocalPlayer.GetSEMan().RemoveStatusEffect(effect.NameHash());
		}
		Game.Step(1000f);
		LocalPlayer.GetInventory().GetAllItems().Clear();
		LocalPlayer.m_messages.Clear();
		EnvMan.DayFraction = 0.5f;
		return LocalPlayer;
	}

	public static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);
	public static CustomItem Item(string name) => ItemManager.Instance.Items.First(i => i.ItemPrefab.name == name);
	public static CustomPiece Piece(string name) => PieceManager.Instance.Pieces.First(p => p.PiecePrefab.name == name);
	public static string Costs(RequirementConfig[] requirements) => string.Join(",", requirements.Select(r => $"{r.Item}:{r.Amount}"));

	public static ItemDrop.ItemData Give(string prefab, int amount = 1)
	{
		LocalPlayer.GetInventory().AddItem(Prefab(prefab), amount);
		return LocalPlayer.GetInventory().GetAllItems().Last(i => i.m_dropPrefab.name == prefab);
	}

	public static bool Drink(string prefab) => LocalPlayer.ConsumeItem(LocalPlayer.GetInventory(), Give(prefab));

	public static T Running<T>(string name) where T : StatusEffect =>
		LocalPlayer.GetSEMan().GetStatusEffects().OfType<T>().SingleOrDefault(e => e.name == name);

	public static string Text(string token) => Localization.instance.Localize(token);

	/// <summary>A mono PCM WAV of the samples, at the given bits per sample.</summary>
	public static byte[] Wav(short bits, params float[] samples)
	{
		var data = bits == 16 ? samples.SelectMany(s => BitConverter.GetBytes((short)(s * 32767))).ToArray() : samples.Select(s => (byte)(128 + s * 127)).ToArray();
		var wav = new MemoryStream();
		var w = new BinaryWriter(wav);
		w.Write(Encoding.ASCII.GetBytes("RIFF"));
		w.Write(36 + data.Length);
		w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
		w.Write(16);
		w.Write((short)1);
		w.Write((short)1);
		w.Write(22050);
		w.Write(22050 * bits / 8);
		w.Write((short)(bits / 8));
		w.Write(bits);
		w.Write(Encoding.ASCII.GetBytes("data"));
		w.Write(data.Length);
		w.Write(data);
		return wav.ToArray();
	}

	/// <summary>
	/// A second, separate game and plugin in their own load context, for settings that can only
	/// differ from one start to the next; returns its ItemManager.
	/// </summary>
	public static (Assembly Stubs, dynamic Items) Isolated(string config)
	{
		var folder = Folder + "-isolated";
		Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
		File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "synolin.kongstrong.cfg"), config);
		var context = new Context();
		var stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
		stubs.GetType("Game").GetMethod("Start").Invoke(null, [folder]);
		stubs.GetType("BepInEx.Bootstrap.Chainloader").GetMethod("LoadPlugins").Invoke(null, [context.LoadFromAssemblyName(new AssemblyName("KongStrong"))]);
		stubs.GetType("Jotunn.Managers.PrefabManager").GetMethod("InvokeOnVanillaPrefabsAvailable").Invoke(null, null);
		return (stubs, ((dynamic)stubs.GetType("Jotunn.Managers.ItemManager").GetProperty("Instance").GetValue(null)).Items);
	}

	private sealed class Context : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name) => name.Name is "Stubs" or "KongStrong"
			? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))
			: null;
	}
}
