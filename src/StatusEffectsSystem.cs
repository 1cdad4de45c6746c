/*
 * Decides whether status effects land on a creature, then applies, renews, levels or removes them
 * in its EffectsController. The use, hit and wound paths share one pattern: get or create the
 * single StatusEffectBadLuck tracker, ask GetAdjustedChance for the chance raised by earlier
 * misses, and roll Random.Range. On success they apply through ApplyStatusEffect and reset that
 * id's miss counter; on failure they increment it. Effect settings come from Data.StatusEffects
 * records, and the link between damage types and effects comes from Data.DamageTypes records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN;

public static class StatusEffectsSystem
{
	/// <summary>
	/// An ammo override on the weapon wins over the damage type's default effect. An empty override
	/// falls through to the damage type, and the result is null when neither gives one.
	/// </summary>
	public static string GetPrimaryStatusEffectId(string damageType, WeaponComponent weapon = null)
	{
		string text = weapon?.OverridenAmmo?.StatusEffectId;
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		return Data.DamageTypes.GetRecord(damageType)?.StatusEffect;
	}

	/// <summary>
	/// Linear scan that returns the first StatusEffect whose id matches, or null when none does.
	/// </summary>
	public static StatusEffect FindById(EffectsController effects, string effectId)
	{
		foreach (BaseEffect effect in effects)
		{
			if (effect is StatusEffect statusEffect && statusEffect.StatusEffectId == effectId)
			{
				return statusEffect;
			}
		}
		return null;
	}

	public static bool HasEffectById(EffectsController effects, string effectId)
	{
		foreach (BaseEffect effect in effects)
		{
			if (effect is StatusEffect statusEffect && statusEffect.StatusEffectId == effectId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A matching effect already present is renewed by HandleExistingEffect and the method returns
	/// at once. Otherwise a new effect starts at initialLevel.
	/// </summary>
	public static void ApplyStatusEffect(string id, EffectsController effectsController, int initialLevel = 1)
	{
		foreach (BaseEffect effect in effectsController.Effects)
		{
			if (effect is StatusEffect statusEffect && statusEffect.StatusEffectId == id)
			{
				HandleExistingEffect(statusEffect, initialLevel);
				return;
			}
		}
		StatusEffect effect2 = new StatusEffect(id, initialLevel);
		effectsController.Add(effect2, false);
	}

	public static void TryApplyStatusEffectOnUse(string id, float applyChance, Player player)
	{
		EffectsController effectsController = player.CreatureData.EffectsController;
		StatusEffectBadLuck orCreateBadLuck = GetOrCreateBadLuck(effectsController);
		float adjustedChance = GetAdjustedChance(effectsController, id, applyChance);
		if (UnityEngine.Random.Range(0f, 1f) <= adjustedChance)
		{
			// Effects with static progression are applied at level 0 instead of the default level
			// 1.
			if (Data.StatusEffects.GetRecord(id).ProgressionType == StatusEffectProgressionType.Static)
			{
				ApplyStatusEffect(id, player.CreatureData.EffectsController, 0);
			}
			else
			{
				ApplyStatusEffect(id, player.CreatureData.EffectsController);
			}
			orCreateBadLuck.ResetCounter(id);
			if (id == "infectionEffect")
			{
				player.RaisePerkAction(PerkLevelUpActionType.ReceiveInfection);
			}
			// Any id ending in "Addiction" counts as an addiction; CountAddictionStacks uses the
			// same suffix rule.
			if (id.EndsWith("Addiction"))
			{
				player.RaisePerkAction(PerkLevelUpActionType.ReceiveAddiction);
			}
		}
		else
		{
			orCreateBadLuck.IncrementCounter(id);
		}
	}

	public static void TryApplyStatusEffectOnHit(string statusEffectId, int incomeDamage, string damageType, Creature creature, float statusEffectDamageMult, float statusEffectChanceToApplyBonus, float statusEffectDmgModBonus, float statusEffectResistModBonus)
	{
		// Both null and the literal "none" mean the hit carries no status effect.
		if (statusEffectId == null || statusEffectId == "none")
		{
			return;
		}
		if (ShouldIgnoreStatusEffect(creature.CreatureData, statusEffectId))
		{
			return;
		}
		EffectsController effectsController = creature.CreatureData.EffectsController;
		DamageTypeRecord record = Data.DamageTypes.GetRecord(damageType);
		StatusEffectBadLuck orCreateBadLuck = GetOrCreateBadLuck(effectsController);
		// The base chance is the damage type's ChanceToApply plus the bonus, for example 0.2 + 0.1
		// = 0.3, before the bad-luck adjustment.
		float adjustedChance = GetAdjustedChance(effectsController, statusEffectId, record.ChanceToApply + statusEffectChanceToApplyBonus);
		if (UnityEngine.Random.Range(0f, 1f) <= adjustedChance)
		{
			// Ids tied to some damage type get a level derived from the damage after resists. Any
			// other id starts at level 1.
			int level = (HasAttachedDamageType(statusEffectId) ? CalculateProgression(incomeDamage, creature, record, statusEffectDmgModBonus, statusEffectResistModBonus, statusEffectDamageMult) : 1);
			ApplyStatusEffect(statusEffectId, creature.CreatureData.EffectsController, level);
			orCreateBadLuck.ResetCounter(statusEffectId);
		}
		else
		{
			orCreateBadLuck.IncrementCounter(statusEffectId);
		}
	}

	public static void TryApplyStatusEffectOnWound(string id, float chanceToApply, BodyPartWound bodyPartWound, EffectsController effectController)
	{
		StatusEffectBadLuck orCreateBadLuck = GetOrCreateBadLuck(effectController);
		float adjustedChance = GetAdjustedChance(effectController, id, chanceToApply);
		if (UnityEngine.Random.Range(0f, 1f) <= adjustedChance)
		{
			ApplyStatusEffect(id, effectController);
			orCreateBadLuck.ResetCounter(id);
			// Marks the wound so it is known to carry an effect.
			bodyPartWound.HasAttachedEffect = true;
		}
		else
		{
			orCreateBadLuck.IncrementCounter(id);
		}
	}

	/// <summary>
	/// Shifts the level of an existing effect and removes it from the controller once the level
	/// reaches zero or below. A missing effect is ignored.
	/// </summary>
	public static void ChangeProgressionLevel(string id, int initialLevel, EffectsController effects, bool force = false)
	{
		StatusEffect statusEffect = FindById(effects, id);
		if (statusEffect != null)
		{
			statusEffect.ApplyLevelChange(initialLevel, force, false);
			if (statusEffect.Level <= 0)
			{
				effects.Remove(statusEffect.ID);
			}
		}
	}

	/// <summary>
	/// Returns the resist list of the first damage type linked to this effect, or null when no type
	/// links to it.
	/// </summary>
	public static List<string> GetResistTypesByStatusEffectId(string id)
	{
		foreach (DamageTypeRecord record in Data.DamageTypes.Records)
		{
			if (record.StatusEffect == id)
			{
				return record.ResistTypes;
			}
		}
		return null;
	}

	public static void ToggleParentStatusEffectProgression(EffectsController effectsController, string id, bool toggle)
	{
		StatusEffect statusEffect = FindById(effectsController, id);
		if (statusEffect != null)
		{
			statusEffect.IsProgressionIgnored = toggle;
		}
	}

	/// <summary>
	/// Worked example: base 0.3, a counter of 4 and a BadLuckStep of 0.05 give 0.3 + 0.2 = 0.5,
	/// which is then clamped to [0, BadLuckCap]. With a cap of 0.4 the result is 0.4.
	/// </summary>
	public static float GetAdjustedChance(EffectsController effects, string effectId, float baseChance)
	{
		StatusEffectsRecord record = Data.StatusEffects.GetRecord(effectId);
		if (record == null)
		{
			// An id with no record gets chance 0.
			return 0f;
		}
		if (HasEffectById(effects, effectId) && record.RenewalType == StatusEffectRenewalType.Reset)
		{
			return 1f;
		}
		StatusEffectBadLuck statusEffectBadLuck = effects.First<StatusEffectBadLuck>();
		// Without a tracker the base chance is returned unclamped. The TryApply paths create the
		// tracker first, so only other callers reach this branch.
		if (statusEffectBadLuck == null)
		{
			return baseChance;
		}
		int counter = statusEffectBadLuck.GetCounter(effectId);
		float num = (float)counter * record.BadLuckStep;
		return Mathf.Clamp(baseChance + num, 0f, record.BadLuckCap);
	}

	public static void RemoveStatusEffect(string effectId, EffectsController effectsController)
	{
		StatusEffect statusEffect = FindById(effectsController, effectId);
		if (statusEffect != null)
		{
			// Sets Level to 0 rather than removing the effect from the controller here.
			statusEffect.Level = 0;
		}
	}

	/// <summary>
	/// check if creature has effect that provide immunity to status effect
	/// </summary>
	public static bool HasStatusImmune(CreatureData creatureData, string effectId)
	{
		foreach (BaseEffect effect in creatureData.EffectsController)
		{
			if (effect is WoundEffectStatusImmune woundEffectStatusImmune && woundEffectStatusImmune.StatusId == effectId)
			{
				return true;
			}
		}
		return false;
	}

	public static bool HasAssociatedStatusEffect(string dmgType)
	{
		foreach (DamageTypeRecord record in Data.DamageTypes.Records)
		{
			if (record.Id == dmgType)
			{
				// A matching record whose effect is "none" ends the search with false.
				if (!(record.StatusEffect != "none"))
				{
					break;
				}
				return true;
			}
		}
		return false;
	}

	public static int CountAddictionStacks(EffectsController effectsController)
	{
		int num = 0;
		foreach (BaseEffect effect in effectsController)
		{
			// Counts separate StatusEffect entries, not their levels.
			if (effect is StatusEffect { StatusEffectId: var statusEffectId } && statusEffectId.EndsWith("Addiction"))
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Checked in order: an empty id, the creature-wide infection ignore, the wound slot's ignore
	/// list (only when a slotRecord is given), and an immunity effect on the creature.
	/// </summary>
	public static bool ShouldIgnoreStatusEffect(CreatureData creatureData, string statusEffectId, WoundSlotRecord slotRecord = null)
	{
		if (string.IsNullOrEmpty(statusEffectId))
		{
			return true;
		}
		if (creatureData.IgnoreInfection && statusEffectId == "infectionEffect")
		{
			return true;
		}
		if (slotRecord != null && slotRecord.IgnoreStatusEffects.Contains(statusEffectId))
		{
			return true;
		}
		if (HasStatusImmune(creatureData, statusEffectId))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every roll path goes through here, so the miss counters live in one tracker per controller
	/// and persist across attempts.
	/// </summary>
	private static StatusEffectBadLuck GetOrCreateBadLuck(EffectsController effects)
	{
		StatusEffectBadLuck statusEffectBadLuck = effects.First<StatusEffectBadLuck>();
		if (statusEffectBadLuck == null)
		{
			statusEffectBadLuck = new StatusEffectBadLuck();
			effects.Add(statusEffectBadLuck, true);
		}
		return statusEffectBadLuck;
	}

	private static bool HasAttachedDamageType(string id)
	{
		foreach (DamageTypeRecord record in Data.DamageTypes.Records)
		{
			if (record.StatusEffect == id)
			{
				return true;
			}
		}
		return false;
	}

	private static int CalculateProgression(int incomeDmg, Creature creature, DamageTypeRecord record, float dmgModBonus, float resistModBonus, float dmgMult)
	{
		int resistMinimum = DamageSystem.CalculateMinimalResist(creature, record);
		// The dmgMult factor scales only the damage modifier, and the result is rounded to a whole
		// level, for example 7.6 becomes 8.
		return Mathf.RoundToInt(DamageSystem.CalculateDamage(incomeDmg, resistMinimum, (record.StatusDamageModifier + dmgModBonus) * dmgMult, record.StatusResistModifier + resistModBonus));
	}

	private static void HandleExistingEffect(StatusEffect statusEffect, int initialLevel)
	{
		// Damage renewal changes the level with the last flag set, Reset restarts the effect, and
		// Refresh refreshes it. Any other renewal type leaves the effect unchanged.
		switch (Data.StatusEffects.GetRecord(statusEffect.StatusEffectId).RenewalType)
		{
		case StatusEffectRenewalType.Damage:
			statusEffect.ApplyLevelChange(initialLevel, false, true);
			break;
		case StatusEffectRenewalType.Reset:
			statusEffect.ResetStatusEffect();
			break;
		case StatusEffectRenewalType.Refresh:
			statusEffect.RefreshStatusEffect();
			break;
		}
	}
}
