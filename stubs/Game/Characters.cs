// Stand-in for the game's own assembly: characters, the player and status effects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
	private ZSyncAnimation m_zanim;
	private SEMan m_seman;
	public float m_health = 25f;

	private void Awake()
	{
		m_zanim = GetComponent<ZSyncAnimation>();
		m_seman = new SEMan(this);
	}

	public SEMan GetSEMan() => m_seman;
	public bool IsDead() => m_health <= 0f;

	// The stand-in has no combat: a living character is never busy.
	public bool InAttack() => false;
	public bool InDodge() => false;
	public bool CanMove() => !IsDead();

	public virtual void Message(MessageHud.MessageType type, string msg)
	{
	}
}

public class Humanoid : Character
{
	protected Inventory m_inventory = new("Inventory", 8, 4);

	public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
	public static Player m_localPlayer;

	public StatusEffect m_guardianSE;
	public readonly List<ItemDrop.ItemData.SharedData> m_foods = new();
	public readonly List<string> m_messages = new();

	/// <summary>Shows the localized message and keeps it; the last one is the newest.</summary>
	public override void Message(MessageHud.MessageType type, string msg)
	{
		// The game shows the message on its HUD; this stub instead keeps the localized text in
		// m_messages and prints it to the console.
		m_messages.Add(Localization.instance.Localize(msg));
		Console.WriteLine($"[{type}] {m_messages[^1]}");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
	{
		var shared = item.m_shared;
		var effect = shared.m_consumeStatusEffect;
		if (effect != null && !string.IsNullOrEmpty(effect.m_category) && GetSEMan().HaveStatusEffectCategory(effect.m_category))
		{
			Message(MessageHud.MessageType.Center, "$msg_cantconsume");
			return false;
		}
		if (effect != null)
		{
			GetSEMan().AddStatusEffect(effect, true);
		}
		// Every food with a value is appended with no slot limit or check for the same food,
		// unlike the game, which can refuse food when its slots are full or that food is still
		// active.
		if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
		{
			m_foods.Add(shared);
		}
		inventory.RemoveOneItem(item);
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool ActivateGuardianPower()
	{
		if (m_guardianSE == null)
		{
			return false;
		}
		GetSEMan().AddStatusEffect(m_guardianSE, true);
		return true;
	}
}

public class ZSyncAnimation : MonoBehaviour
{
	/// <summary>Every trigger set, in order.</summary>
	public readonly List<string> m_triggers = new();

	/// <summary>
	/// Only records the name, where the game's ZSyncAnimation sets the trigger on the animator and
	/// syncs it.
	/// </summary>
	public void SetTrigger(string name) => m_triggers.Add(name);
}

/// <summary>The status effects running on one character; the game loop ages them.</summary>
public class SEMan(Character character)
{
	private readonly List<StatusEffect> m_statusEffects = new();

	public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false) =>
		AddStatusEffect(ObjectDB.instance.GetStatusEffect(nameHash), resetTime);

	public StatusEffect AddStatusEffect(StatusEffect effect, bool resetTime = false)
	{
		if (effect == null)
		{
			return null;
		}
		var running = m_statusEffects.FirstOrDefault(e => e.NameHash() == effect.NameHash());
		if (running != null)
		{
			if (resetTime)
			{
				running.m_time = 0f;
			}
			return running;
		}
		var copy = effect.Clone();
		m_statusEffects.Add(copy);
		copy.Setup(character);
		return copy;
	}

	public List<StatusEffect> GetStatusEffects() => m_statusEffects;
	public bool HaveStatusEffectCategory(string category) => m_statusEffects.Any(e => e.m_category == category);

	public void RemoveStatusEffect(int nameHash)
	{
		var running = m_statusEffects.FirstOrDefault(e => e.NameHash() == nameHash);
		if (running != null)
		{
			m_statusEffects.Remove(running);
			running.Stop();
		}
	}

	/// <summary>Ages every effect and stops the ones that are done.</summary>
	public void Update(float dt)
	{
		foreach (var effect in m_statusEffects.ToList())
		{
			effect.m_time += dt;
			if (effect.IsDone())
			{
				m_statusEffects.Remove(effect);
				effect.Stop();
			}
		}
	}
}

public class StatusEffect : ScriptableObject
{
	public string m_name = "";
	public string m_tooltip = "";
	public string m_category = "";
	public Sprite m_icon;
	public float m_ttl;
	public float m_time;
	public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
	public string m_startMessage = "";
	public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
	public string m_stopMessage = "";
	public EffectList m_startEffects = new();
	public EffectList m_stopEffects = new();
	protected Character m_character;

	public int NameHash() => name.GetStableHashCode();
	public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
	public bool IsDone() => m_ttl > 0f && m_time > m_ttl;

	public virtual void Setup(Character character)
	{
		m_character = character;
		if (!string.IsNullOrEmpty(m_startMessage))
		{
			character.Message(m_startMessageType, m_startMessage);
		}
		m_startEffects?.Create(character.transform.position, character.transform.rotation, character.transform);
	}

	public virtual void Stop()
	{
		if (m_character == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(m_stopMessage))
		{
			m_character.Message(m_stopMessageType, m_stopMessage);
		}
		m_stopEffects?.Create(m_character.transform.position, m_character.transform.rotation);
	}
}

/// <summary>
/// Fields only: the game's SE_Stats applies them, such as up-front stamina and eitr on Setup and
/// regen and speed modifiers while running, but nothing in this stub reads them.
/// </summary>
public class SE_Stats : StatusEffect
{
	public float m_staminaUpFront;
	public float m_eitrUpFront;
	public float m_healthOverTime;
	public float m_healthOverTimeDuration;
	public float m_healthOverTimeInterval = 5f;
	public float m_staminaRegenMultiplier = 1f;
	public float m_healthRegenMultiplier = 1f;
	public float m_eitrRegenMultiplier = 1f;
	public float m_speedModifier;
	public float m_runStaminaDrainModifier;
	public float m_jumpStaminaUseModifier;
	public float m_addMaxCarryWeight;
	public List<HitData.DamageModPair> m_mods = new();
}

public class HitData
{
	public enum DamageType
	{
		Blunt,
		Slash,
		Pierce,
		Chop,
		Pickaxe,
		Fire,
		Frost,
		Lightning,
		Poison,
		Spirit
	}

	public enum DamageModifier
	{
		Normal,
		Resistant,
		Weak,
		Immune,
		Ignore,
		VeryResistant,
		VeryWeak
	}

	[Serializable]
	public struct DamageModPair
	{
		public DamageType m_type;
		public DamageModifier m_modifier;
	}
}

public class MessageHud
{
	public enum MessageType
	{
		TopLeft = 1,
		Center = 2
	}
}
