/*
 * A placeable tap that keeps its remaining servings on its network object, so every client sees
 * one count. Awake fills a new tap to Full, using it pours one serving and applies the shared
 * Effect, and using an XXL item on it refills it.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace KongStrong;

// A tap with a networked serving count, refilled by using an XXL drink on it.
internal class KongTap : MonoBehaviour, Hoverable, Interactable
{
	internal static int Full = 38;
	internal const string XxlToken = "$item_kong_xxl";

	internal static StatusEffect Effect;

	private const string ServingsKey = "kong_servings";

	private ZNetView _nview;

	private void Awake()
	{
		_nview = GetComponent<ZNetView>();
		if (_nview == null || _nview.GetZDO() == null)
		{
			return; // No ZDO yet: nothing to set up.
		}

		// New taps start full; a placed tap already carries its count on the ZDO.
		if (_nview.IsOwner() && _nview.GetZDO().GetInt(ServingsKey, -1) < 0)
		{
			// Only the owner writes, and -1 marks a count that was never set, so a stored 0 from
			// an emptied tap is not refilled on load.
			_nview.GetZDO().Set(ServingsKey, Full);
		}
	}

	/// <summary>
	/// Negative stored values read as 0, and an invalid view reads as an empty tap.
	/// </summary>
	private int Servings =>
		_nview != null && _nview.IsValid() ? Mathf.Max(0, _nview.GetZDO().GetInt(ServingsKey, 0)) : 0;

	public string GetHoverName()
	{
		return Localization.instance.Localize("$piece_kong_tap");
	}

	public float GetHoverOffset()
	{
		return 0f;
	}

	public string GetHoverText()
	{
		var text = $"$piece_kong_tap ({Servings}/{Full})\n" +
		           (Servings > 0 ? "[<color=yellow><b>$KEY_Use</b></color>] $piece_kong_tap_use\n" : "") +
		           "[<color=yellow><b>1-8</b></color>] $piece_kong_tap_refill";

		return Localization.instance.Localize(text);
	}

	// Pours one serving and applies the drink's buff.
	public bool Interact(Humanoid user, bool hold, bool alt)
	{
		if (hold || user is not Player player || player != Player.m_localPlayer || _nview == null || !_nview.IsValid())
		{
			return false;
		}

		var servings = Servings;
		if (servings <= 0)
		{
			player.Message(MessageHud.MessageType.Center, "$msg_kong_tapempty");
			return false;
		}

		if (Effect == null)
		{
			return false;
		}

		// The buff is refused while any effect of the same category is active, and the serving is
		// kept.
		if (player.GetSEMan().HaveStatusEffectCategory(Effect.m_category))
		{
			player.Message(MessageHud.MessageType.Center, "$msg_cantconsume");
			return false;
		}

		// Ownership is claimed before the write so this client's change is the one saved; the new
		// count is the value read above minus one.
		_nview.ClaimOwnership();
		_nview.GetZDO().Set(ServingsKey, servings - 1);
		player.GetSEMan().AddStatusEffect(Effect.NameHash());
		return true;
	}

	public bool UseItem(Humanoid user, ItemDrop.ItemData item)
	{
		if (item == null || item.m_shared.m_name != XxlToken || user is not Player player || _nview == null || !_nview.IsValid())
		{
			return false;
		}

		// The count resets to Full whatever was left, and one XXL item is used up.
		player.GetInventory().RemoveOneItem(item);
		_nview.ClaimOwnership();
		_nview.GetZDO().Set(ServingsKey, Full);
		player.Message(MessageHud.MessageType.Center, "$msg_kong_refilled");
		return true;
	}
}
