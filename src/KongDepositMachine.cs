/*
 * Trades every empty in the local player's inventory for coins in one use, at CoinsPerEmpty coins
 * each, and shows the expected payout in the hover text.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong;

// Use the machine to trade your empties for coins.
internal class KongDepositMachine : MonoBehaviour, Hoverable, Interactable
{
	internal static int CoinsPerEmpty = 1;

	internal const string EmptyToken = "$item_kong_empty";

	public string GetHoverName()
	{
		return Localization.instance.Localize("$piece_kong_automat");
	}

	public float GetHoverOffset()
	{
		return 0f;
	}

	public string GetHoverText()
	{
		var player = Player.m_localPlayer;
		var empties = player == null ? 0 : player.GetInventory().CountItems(EmptyToken);

		return Localization.instance.Localize(
			$"$piece_kong_automat\n[<color=yellow><b>$KEY_Use</b></color>] $piece_kong_automat_use ({empties} × {CoinsPerEmpty} $item_coins)");
	}

	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		// Only a single press by the local player counts; holding the key does nothing.
		if (hold || user is not Player player || player != Player.m_localPlayer)
		{
			return false;
		}

		var inventory = player.GetInventory();
		var empties = inventory.CountItems(EmptyToken);
		if (empties <= 0)
		{
			player.Message(MessageHud.MessageType.Center, "$msg_kong_noempties");
			return false;
		}

		var coins = ObjectDB.instance.GetItemPrefab("Coins");
		// Negative rates are clamped to zero, so a rate of 0 still takes the empties but pays
		// nothing; 5 empties at 2 coins each give 10 coins.
		var amount = empties * Mathf.Max(0, CoinsPerEmpty);
		// Space is checked before anything is removed, so a full inventory or a missing Coins
		// prefab leaves the empties untouched.
		if (coins == null || (amount > 0 && !inventory.CanAddItem(coins, amount)))
		{
			player.Message(MessageHud.MessageType.Center, "$inventory_full");
			return false;
		}

		inventory.RemoveItem(EmptyToken, empties);
		if (amount > 0)
		{
			inventory.AddItem(coins, amount);
		}

		player.Message(MessageHud.MessageType.Center,
			string.Format(Localization.instance.Localize("$msg_kong_deposit"), empties, amount));

		return true;
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item)
	{
		return false;
	}
}
