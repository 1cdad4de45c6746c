/*
 * Per-hit damage state passed between damage steps. The full constructor rolls damage, crit and
 * hit once. It applies the crit multiplier, distance falloff and an overall multiplier, and stores
 * the result in both finalDmg and dirtyDmg. Later code adjusts the public modifier fields, and
 * Clone copies those fields into another instance. ProcessResist then lowers finalDmg by the
 * target's resist to the hit's damage type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;
namespace MELLAFEN
{
    public class DamageHitInfo
    {
        public DmgInfo info;
        public bool wasMiss;
        public bool wasCrit;
        public bool wasOutOfRange;
        public int dirtyDmg;
        public int finalDmg;
        public float woundChanceBonus;
        /// <summary>
        /// Multipliers default to 1, so an instance where they are never set leaves values
        /// unchanged.
        /// </summary>
        public float woundChanceMult = 1f;
        public float painMult = 1f;
        public float resistModifier = 1f;
        public float statusEffectDmgMult = 1;
        public int extraSkipAP;
        public bool silenceDmg;
        public bool doAmpOnWound;
        public bool allowAmputation = true;
        public WoundBonus woundBonus;
        public CellPosition dangerPosition;
        public string statusEffectId;
        public float statusEffectChanceToApplyBonus;
        public float statusEffectDmgModBonus;
        public float statusEffectResistModBonus;
        public float weaponArmorPen;
        public Creature damageDealer;
        public float ampChanceBonus;
        public bool usedWeapon;
        public bool wasMeleeHit;
        public bool wasStun;

        public float corrosiveModifier;
        public bool isPhysical;
        public bool wasThrown;
        public bool wasWound;
        public string woundDmgType;
        public DamageHitInfo()
        {
        }
        public DamageHitInfo(int distance, float overallDmgMult, DmgInfo dmgInfo, float accuracy, float critBonus = 0f, int rangeBegins = 0, int range = 1, float falloff = 0f, bool autoCrit = false, bool autoHit = false, float critDamageBonus = 0f, bool noCrit = false)
        {
            this.info = dmgInfo;
            // isPhysical stays false when the damage type id is null or empty.
            if (!string.IsNullOrEmpty(info.damage))
            {
                this.isPhysical = Data.DamageTypes.GetRecord(info.damage, true).IsPhysical;
            }
            // UnityEngine's integer Random.Range excludes its upper bound, so +1 makes maxDmg
            // reachable.
            int damage = Random.Range(dmgInfo.minDmg, dmgInfo.maxDmg + 1);
            float critRoll = Random.Range(0f, 1f);
            float hitRoll = Random.Range(0f, 1f);
            // noCrit overrides both autoCrit and the roll. Example: critChance 0.1 plus critBonus
            // 0.05 gives a crit when the roll is at most 0.15.
            this.wasCrit = ((autoCrit || critRoll <= dmgInfo.critChance + critBonus) && !noCrit);
            // The miss is rolled separately from the crit, so a hit can be both a crit and a miss.
            this.wasMiss = (hitRoll > accuracy && !autoHit);

            if (this.wasCrit)
            {
                // Example: 10 damage with critDmg 1.5 and a bonus of 0.5 gives 20.
                damage = Mathf.RoundToInt((float)damage * (dmgInfo.critDmg + critDamageBonus));
            }
            // FalloffDamage also sets wasOutOfRange through its out parameter.
            damage = DamageSystem.FalloffDamage(damage, distance, rangeBegins, range, falloff, out this.wasOutOfRange);
            int scaledDamage = Mathf.RoundToInt((float)damage * overallDmgMult);
            // Every constructed hit deals at least 1 before resist, even after falloff or a small
            // multiplier.
            this.finalDmg = Mathf.Max(1, scaledDamage);
            // dirtyDmg keeps the value from before resist once ProcessResist lowers finalDmg.
            this.dirtyDmg = this.finalDmg;
        }
        public void Clone(DamageHitInfo source)
        {
            this.info = source.info;
            this.wasMiss = source.wasMiss;
            this.wasCrit = source.wasCrit;
            this.wasOutOfRange = source.wasOutOfRange;
            this.dirtyDmg = source.dirtyDmg;
            this.finalDmg = source.finalDmg;
            this.woundChanceBonus = source.woundChanceBonus;
            this.woundChanceMult = source.woundChanceMult;
            this.painMult = source.painMult;
            this.extraSkipAP = source.extraSkipAP;
            this.silenceDmg = source.silenceDmg;
            this.doAmpOnWound = source.doAmpOnWound;
            this.allowAmputation = source.allowAmputation;
            this.woundBonus = source.woundBonus;
            this.dangerPosition = source.dangerPosition;
            this.resistModifier = source.resistModifier;
            this.statusEffectId = source.statusEffectId;
            this.statusEffectDmgMult = source.statusEffectDmgMult;
            this.statusEffectChanceToApplyBonus = source.statusEffectChanceToApplyBonus;
            this.statusEffectDmgModBonus = source.statusEffectDmgModBonus;
            this.statusEffectResistModBonus = source.statusEffectResistModBonus;
            this.weaponArmorPen = source.weaponArmorPen;
            this.damageDealer = source.damageDealer;
            this.ampChanceBonus = source.ampChanceBonus;
            this.usedWeapon = source.usedWeapon;
            this.wasMeleeHit = source.wasMeleeHit;
            this.wasStun = source.wasStun;
            this.corrosiveModifier = source.corrosiveModifier;
            this.isPhysical = source.isPhysical;
            this.wasThrown = source.wasThrown;
        }
        public void ProcessResist(IDestroyable target)
        {
            float resist = target.GetResist(this.info.damage);
            // A resist of exactly 1 zeroes the damage outright.
            if (Mathf.Abs(resist - 1f) < Mathf.Epsilon)
            {
                this.finalDmg = 0;
                return;
            }
            // Otherwise damage is scaled by (1 - resist) and floored: 15 damage at 0.3 resist
            // gives FloorToInt(10.5) = 10. A resist below 0 increases damage.
            this.finalDmg = Mathf.FloorToInt((float)this.finalDmg * (1f - resist));
        }
    }
}
