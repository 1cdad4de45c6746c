/*
 * Turns a wound effect name, given as text, into a configured WoundEffect object and then wires
 * that object up through the injected State. CreateWoundEffect picks the concrete type with one
 * string switch. It adds any WoundBonus only to the damage-style effects. For a name it does not
 * know, it logs an error and returns null. GrabDependencies performs only the final State
 * resolution step, for effects that were built some other way. Both methods call into the State
 * field, which is filled through the InjectState attribute, so that field must be set before
 * either method runs.
 */
using UnityEngine;

namespace MELLAFEN
{
	//  завод эффектов
	[RegisterInState]
	public class EffectFactory : Singleton<EffectFactory>
	{
		/// <summary>
		/// Builds the effect named by effectName for the given slot and wound. The name is also
		/// passed into the effect's constructor, so grouped names stay distinguishable inside the
		/// shared classes. parameter1 is the single numeric setting, and seven no-value effects
		/// ignore it. bonus is read only by the four damage cases that follow.
		/// </summary>
		public WoundEffect CreateWoundEffect(string effectName, string slotId, string woundId, float parameter1, WoundBonus bonus = default)
		{
			WoundEffect woundEffect = null;
			// C# string switches compare names exactly and case-sensitively, so "Death" or a name
			// with padding matches nothing. A null effectName also matches no case and ends in the
			// error branch below.
			switch (effectName)
			{
				case "los_reduce":
					// The integer-based effects round parameter1 with Mathf.RoundToInt, which
					// rounds halves to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4.
					woundEffect = new WoundEffectLosReduce(slotId, woundId, effectName, Mathf.RoundToInt(parameter1));
					break;

				case "move_dmg":
					// The rounded value has FractureDamage and PhysicalWoundDamage added to it.
					// For example, parameter1 2.6 rounds to 3, and with FractureDamage 1 and
					// PhysicalWoundDamage 2 the effect is built with 6.
					woundEffect = new WoundEffectMoveDamage(slotId, woundId, effectName, Mathf.RoundToInt(parameter1) + bonus.FractureDamage + bonus.PhysicalWoundDamage);
					break;

				case "dot_dmg":
					// The damage-over-time variant adds DotDamage instead of FractureDamage. Any
					// bonus is added after rounding, so it is never itself rounded.
					woundEffect = new WoundEffectDotDamage(slotId, woundId, effectName, Mathf.RoundToInt(parameter1) + bonus.DotDamage + bonus.PhysicalWoundDamage);
					break;

				case "action_dmg":
					// Uses the same bonus fields as move_dmg.
					woundEffect = new WoundEffectActionDamage(slotId, woundId, effectName, Mathf.RoundToInt(parameter1) + bonus.FractureDamage + bonus.PhysicalWoundDamage);
					break;

				case "apoint_dmg":
					// Unlike the other damage cases, parameter1 is not rounded here, so fractional
					// action point damage survives. DotDamage and PhysicalWoundDamage are added to
					// the raw float.
					woundEffect = new WoundEffectActionPointDamage(slotId, woundId, effectName, parameter1 + bonus.DotDamage + bonus.PhysicalWoundDamage);
					break;

				case "eat_dmg":
					// Rounded like los_reduce, and no bonus is applied.
					woundEffect = new WoundEffectEatDamage(slotId, woundId, effectName, Mathf.RoundToInt(parameter1));
					break;

				case "melee_dmg_reduce":
					// From here on, parameter1 is passed to the constructor unchanged, as a float,
					// and no bonus applies.
					woundEffect = new WoundEffectMeleeDmgReduce(slotId, woundId, effectName, parameter1);
					break;

				case "income_dmg":
					woundEffect = new WoundEffectIncomeDamage(slotId, woundId, effectName, parameter1);
					break;

				case "income_critchance":
					woundEffect = new WoundEffectIncomeCritChance(slotId, woundId, effectName, parameter1);
					break;

				case "accuracy_reduce":
					woundEffect = new WoundEffectAccuracyReduce(slotId, woundId, effectName, parameter1);
					break;

				case "food_calories":
					woundEffect = new WoundEffectCalories(slotId, woundId, effectName, parameter1);
					break;

				case "satiety":
					woundEffect = new WoundEffectSatiety(slotId, woundId, effectName, parameter1);
					break;

				case "vomiting":
					woundEffect = new WoundEffectVomiting(slotId, woundId, effectName, parameter1);
					break;

				case "no_stealth":
					// Flag-style effect: the constructor takes no value, so parameter1 is dropped.
					// The same holds for self_heal, death, run_unavailable and the three
					// spotted_signal variants.
					woundEffect = new WoundEffectNoStealth(slotId, woundId, effectName);
					break;

				case "frozen_stun":
					woundEffect = new WoundEffectFrozenStun(slotId, woundId, effectName, parameter1);
					break;

				case "shock_stun":
					woundEffect = new WoundEffectShockStun(slotId, woundId, effectName, parameter1);
					break;

				case "self_heal":
					woundEffect = new WoundEffectSelfHeal(slotId, woundId, effectName);
					break;

				case "death":
					woundEffect = new WoundEffectDeath(slotId, woundId, effectName);
					break;

				case "run_unavailable":
					woundEffect = new WoundEffectNoRun(slotId, woundId, effectName);
					break;

				case "consume_regen":
					woundEffect = new WoundEffectConsumeRegen(slotId, woundId, effectName, parameter1);
					break;

				case "hallucinations":
					woundEffect = new WoundEffectHallucinations(slotId, woundId, effectName, parameter1);
					break;

				case "max_health":
					woundEffect = new WoundEffectMaxHealth(slotId, woundId, effectName, parameter1);
					break;

				case "pain_threshold_regen":
					woundEffect = new WoundEffectPainThresholdRegen(slotId, woundId, effectName, parameter1);
					break;

				case "qmorph":
					woundEffect = new WoundEffectQmorph(slotId, woundId, effectName, parameter1);
					break;

				case "qmorph_summon":
					woundEffect = new WoundEffectQmorphSummon(slotId, woundId, effectName, parameter1);
					break;

				case "income_pain":
					woundEffect = new WoundEffectPainThresholdModifier(slotId, woundId, effectName, parameter1);
					break;

				case "arm_slot_unavailable":
					woundEffect = new WoundEffectArmUnavailable(slotId, woundId, effectName, parameter1);
					break;

				case "critchance_reduce":
					woundEffect = new WoundEffectCritChance(slotId, woundId, effectName, parameter1);
					break;

				case "melee_crit_chance":
					woundEffect = new WoundEffectMeleeCritChance(slotId, woundId, effectName, parameter1);
					break;

				case "food_unavailable":
					woundEffect = new WoundEffectNoFood(slotId, woundId, effectName, parameter1);
					break;

				case "dodge_reduce":
					woundEffect = new WoundEffectDodgeReduce(slotId, woundId, effectName, parameter1);
					break;

				case "wound_chance":
					woundEffect = new WoundEffectWoundChance(slotId, woundId, effectName, parameter1);
					break;

				case "scatter_angle":
					woundEffect = new WoundEffectScatterAngle(slotId, woundId, effectName, parameter1);
					break;

				case "melee_accuracy":
					woundEffect = new WoundEffectMeleeAccuracy(slotId, woundId, effectName, parameter1);
					break;

				case "ranged_accuracy":
					woundEffect = new WoundEffectRangedAccuracy(slotId, woundId, effectName, parameter1);
					break;

				case "throwback_immune":
					woundEffect = new WoundEffectThrowbackImmune(slotId, woundId, effectName, parameter1);
					break;

				case "firearm_range":
					woundEffect = new WoundEffectFirearmRange(slotId, woundId, effectName, parameter1);
					break;

				case "multi_hit":
					woundEffect = new WoundEffectMultiHit(slotId, woundId, effectName, parameter1);
					break;

				case "added_projectile":
					woundEffect = new WoundEffectAddedProjectile(slotId, woundId, effectName, parameter1);
					break;

				case "fov_angle":
					woundEffect = new WoundEffectFov(slotId, woundId, effectName, parameter1);
					break;

				case "spotted_radius":
					woundEffect = new WoundEffectSpottedRadius(slotId, woundId, effectName, parameter1);
					break;

				case "no_spotted_signal":
					woundEffect = new WoundEffectNoSpottedSignal(slotId, woundId, effectName);
					break;

				case "run_spotted_signal":
					woundEffect = new WoundEffectRunSpottedSignal(slotId, woundId, effectName);
					break;

				case "walk_spotted_signal":
					woundEffect = new WoundEffectWalkSpottedSignal(slotId, woundId, effectName);
					break;

				case "items_weight":
					woundEffect = new WoundEffectItemWeight(slotId, woundId, effectName, parameter1);
					break;

				case "backpack_weight":
					woundEffect = new WoundEffectBackpackWeight(slotId, woundId, effectName, parameter1);
					break;

				case "wound_heal_chance":
					woundEffect = new WoundEffectWoundHealChance(slotId, woundId, effectName, parameter1);
					break;

				case "bonus_vest_slot":
					woundEffect = new WoundEffectBonusVestSlot(slotId, woundId, effectName, parameter1);
					break;

				case "regen_efficacy":
					woundEffect = new WoundEffectRegenEfficacy(slotId, woundId, effectName, parameter1);
					break;

				case "stealth_ap":
					woundEffect = new WoundEffectStealthAP(slotId, woundId, effectName, parameter1);
					break;

				case "walk_ap":
					woundEffect = new WoundEffectWalkAP(slotId, woundId, effectName, parameter1);
					break;

				case "run_ap":
					woundEffect = new WoundEffectRunAP(slotId, woundId, effectName, parameter1);
					break;

				case "added_ap":
					woundEffect = new WoundEffectAddedAP(slotId, woundId, effectName, parameter1);
					break;

				case "perk_exp_modifier":
					woundEffect = new WoundEffectPerkExpModifier(slotId, woundId, effectName, parameter1);
					break;

				case "perk_cooldown":
					woundEffect = new WoundEffectPerkCooldown(slotId, woundId, effectName, parameter1);
					break;

				case "crit_damage":
					woundEffect = new WoundEffectCritDamage(slotId, woundId, effectName, parameter1);
					break;

				case "mission_points":
					woundEffect = new WoundEffectMissionPoints(slotId, woundId, effectName, parameter1);
					break;

				case "addiction_chance":
					woundEffect = new WoundEffectAddictionChance(slotId, woundId, effectName, parameter1);
					break;

				case "melee_throw_range":
					woundEffect = new WoundEffectMeleeThrowRange(slotId, woundId, effectName, parameter1);
					break;

				case "passive_regen":
					woundEffect = new WoundEffectPassiveRegen(slotId, woundId, effectName, parameter1);
					break;

				case "pain_to_melee_dmg":
					woundEffect = new WoundEffectPainToMeleeDamage(slotId, woundId, effectName, parameter1);
					break;

				case "added_wound_chance_mult":
					woundEffect = new WoundEffectAddedWoundChanceMult(slotId, woundId, effectName, parameter1);
					break;

				case "wound_chance_mult":
					woundEffect = new WoundEffectWoundChanceMult(slotId, woundId, effectName, parameter1);
					break;

				case "reload_duration":
					woundEffect = new WoundEffectReloadDuration(slotId, woundId, effectName, parameter1);
					break;

				case "implant_cooldown":
					woundEffect = new WoundEffectImplantCooldown(slotId, woundId, effectName, parameter1);
					break;

				case "falloff_bonus":
					woundEffect = new WoundEffectFalloff(slotId, woundId, effectName, parameter1);
					break;

				case "inner_jammer":
					woundEffect = new WoundEffectInnerJammer(slotId, woundId, effectName, parameter1);
					break;

				case "revealing_eye":
					woundEffect = new WoundEffectRevealingEye(slotId, woundId, effectName, parameter1);
					break;

				case "trembling_whisper":
					woundEffect = new WoundEffectTremblingWhisper(slotId, woundId, effectName, parameter1);
					break;

				case "more_dmg_mult":
					woundEffect = new WoundEffectMoreDamage(slotId, woundId, effectName, parameter1);
					break;

				case "more_resist_mult":
					woundEffect = new WoundEffectMoreResist(slotId, woundId, effectName, parameter1);
					break;

				case "dmg_to_starv":
					woundEffect = new WoundEffectDmgToStarvation(slotId, woundId, effectName, parameter1);
					break;

				case "stun_immune":
					woundEffect = new WoundEffectStunImmune(slotId, woundId, effectName, parameter1);
					break;

				case "burn_immune":
					woundEffect = new WoundEffectBurnImmune(slotId, woundId, effectName, parameter1);
					break;

				case "implant_recovery":
					woundEffect = new WoundEffectImplantRecovery(slotId, woundId, effectName, parameter1);
					break;

				case "reveal_sensor":
					woundEffect = new WoundEffectRevealSensor(slotId, woundId, effectName, parameter1);
					break;

				case "noise_generator":
					woundEffect = new WoundEffectNoiseGenerator(slotId, woundId, effectName, parameter1);
					break;

				case "implant_drop_chance":
					woundEffect = new WoundEffectImplantDropChance(slotId, woundId, effectName, parameter1);
					break;

				case "sprint_accuracy_mult":
					woundEffect = new WoundEffectSprintAccuracyMult(slotId, woundId, effectName, parameter1);
					break;

				case "implant_move_recovery":
					woundEffect = new WoundEffectImplantMoveRecovery(slotId, woundId, effectName, parameter1);
					break;

				case "status_overheat":
					woundEffect = new WoundEffectOverheat(slotId, woundId, effectName, parameter1);
					break;

				case "cortex_autotrigger":
					woundEffect = new WoundEffectCortexAutoTrigger(slotId, woundId, effectName, parameter1);
					break;

				case "acid_step":
					woundEffect = new WoundEffectAcidStep(slotId, woundId, effectName, parameter1);
					break;

				// Each damage-type name in this group maps to one shared class. That class
				// receives the full name, which is its only way to tell which type it covers. A
				// new damage type therefore needs both a label here and handling inside the class.
				case "wound_immune_blunt":
				case "wound_immune_pierce":
				case "wound_immune_lacer":
				case "wound_immune_fire":
				case "wound_immune_beam":
				case "wound_immune_shock":
				case "wound_immune_poison":
				case "wound_immune_cold":
				case "wound_immune_explosion":
				case "wound_immune_plasma":
				case "wound_immune_chaos":

					woundEffect = new WoundEffectWoundImmune(slotId, woundId, effectName, parameter1);
					break;

				// Same pattern for resistances, which cover eight of the eleven types in the wound
				// immunity group.
				case "resist_blunt":
				case "resist_pierce":
				case "resist_lacer":
				case "resist_fire":
				case "resist_beam":
				case "resist_shock":
				case "resist_poison":
				case "resist_cold":

					woundEffect = new WoundEffectResist(slotId, woundId, effectName, parameter1);
					break;

				// Full immunities use the same eight type suffixes as the resist group.
				case "immune_blunt":
				case "immune_pierce":
				case "immune_lacer":
				case "immune_fire":
				case "immune_beam":
				case "immune_shock":
				case "immune_poison":
				case "immune_cold":

					woundEffect = new WoundEffectImmune(slotId, woundId, effectName, parameter1);
					break;

				// Status immunities keep the exact mixed-case suffixes, so the name must match
				// them character for character.
				case "status_immune_infectionEffect":
				case "status_immune_poisonEffect":
				case "status_immune_morphineAddiction":
				case "status_immune_alcoholAddiction":
				case "status_immune_nicotineAddiction":
				case "status_immune_gavaahAddiction":
				case "status_immune_coldEffect":
				case "status_immune_beamEffect":
				case "status_immune_shockEffect":

					woundEffect = new WoundEffectStatusImmune(slotId, woundId, effectName, parameter1);
					break;
			}

			// Reached for any name that no case matched. The caller gets null instead of an
			// exception and must check for it; nothing is passed to the State.
			if (woundEffect == null)
			{
				Debug.LogError("Error: Failed to create wound effect with id " + effectName + ".");
				return null;
			}

			// Resolution runs only after construction succeeded. The returned effect has already
			// been passed through the State.
			_state.Resolve(woundEffect);
			return woundEffect;
		}

		/// <summary>
		/// Runs only the State resolution that CreateWoundEffect applies to its own output, for an
		/// effect that was constructed elsewhere. Nothing is created here.
		/// </summary>
		public void GrabDependencies(BaseEffect effect)
		{
			_state.Resolve(effect);
		}

		/// <summary>
		/// Holds the same text as the "max_health" case label, so changing one without the other
		/// breaks the match between them.
		/// </summary>
		public const string MAX_HEALTH_VALUE = "max_health";
		/// <summary>
		/// Readonly and never assigned in this class; the InjectState attribute is the only visible
		/// way it receives a value. Until it is set, both methods fail at their Resolve call.
		/// </summary>
		[InjectState] private readonly State _state;
	}
}
