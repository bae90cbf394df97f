// The start: does the host's part (the game and the mod loader) and prints what the plugin added.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Configs;
using Jotunn.Managers;

// The game folder is the first argument, else "game" under the current directory, turned into an
// absolute path.
var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Game.Start(folder);
// Loads the KongStrong assembly by its name and lets the loader create every plugin class found in
// it.
Chainloader.LoadPlugins(Assembly.Load("KongStrong"));
// Raises Jotunn's vanilla-prefabs-available event as the game would, so anything registered in
// response to that event is in place only after this call.
PrefabManager.InvokeOnVanillaPrefabsAvailable();

// Resolves $tokens and puts multi-line texts on one line, e.g. "A\n\nB" becomes "A; ; B".
string Text(string token) => Localization.instance.Localize(token).Replace("\n", "; ");
// Each requirement prints as amount and item, e.g. "3 Coins (not recovered)" when it is not given
// back.
string Costs(RequirementConfig[] requirements) =>
	string.Join(", ", requirements.Select(r => $"{r.Amount} {r.Item}" + (r.Recover ? "" : " (not recovered)")));

Console.WriteLine("\nItems:");
foreach (var item in ItemManager.Instance.Items)
{
	// An item with an empty requirement list prints as "no recipe" and shows no amount or station.
	var recipe = item.Config.Requirements.Length == 0 ? "no recipe"
		: $"{item.Config.Amount} at {item.Config.CraftingStation}: {Costs(item.Config.Requirements)}";
	Console.WriteLine($"  {item.ItemPrefab.name}: {Text(item.ItemDrop.m_itemData.m_shared.m_name)} - {recipe}");
}
Console.WriteLine("Status effects:");
foreach (var effect in ItemManager.Instance.StatusEffects.Select(e => e.StatusEffect))
{
	Console.WriteLine($"  {effect.name}: {Text(effect.m_name)}, {effect.m_ttl} s - {Text(effect.m_tooltip)}");
}
Console.WriteLine("Fermenter:");
foreach (var conversion in ItemManager.Instance.ItemConversions.Select(c => c.Config))
{
	Console.WriteLine($"  {conversion.FromItem} -> {conversion.ProducedItems} x {conversion.ToItem}");
}
Console.WriteLine("Pieces:");
foreach (var piece in PieceManager.Instance.Pieces)
{
	Console.WriteLine($"  {piece.PiecePrefab.name}: {Text(piece.Piece.m_name)} on {piece.Config.PieceTable}, "
		+ $"station {piece.Config.CraftingStation ?? "none"}: {Costs(piece.Config.Requirements)}");
}
Console.WriteLine($"Config: {Path.Combine(Paths.ConfigPath, "synolin.kongstrong.cfg")}");
