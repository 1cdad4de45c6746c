/*
 * Holds the settings for one kind of ammunition: ballistic type, ammo amount range, stack limit,
 * damage and accuracy modifiers, status effect chance and projectile. It also carries the marker
 * interfaces for stacking, vest placement and expiry. Two flags are computed from string fields
 * instead of being stored.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Типы боеприпасов
    /// </summary>
    [Serializable]
    public class AmmoRecord : ItemRecord, IStackableRecord, IAllowInVestRecord, IExpirableRecord
    {
        public override int InventorySortOrder => 8;

        /// <summary>
        /// Matches the substring anywhere in Id, so any id that contains it counts, not only ids
        /// that start with it.
        /// </summary>
        public bool IsImplictedAmmo => Id.Contains("implicted_");

        /// <summary>
        /// Exact, case-sensitive comparison against AmmoType.
        /// </summary>
        public bool IsChargeOnly => AmmoType == "BatteryCells";

        public AmmoBallisticType BallisticType { get; set; }
        
        public int MinAmmoAmount { get; set; }
        public int MaxAmmoAmount { get; set; }

        public short MaxStack { get; set; }
        public string AmmoType { get; set; }
        public string DmgType { get; set; }
        public float DmgCritChance { get; set; }

        public int RangeBonus { get; set; }
        public float AccuracyMult { get; set; }
        public float ScatterMult { get; set; }
        public float DamageMult { get; set; }
        public int BulletCastsPerShot { get; set; }

        public string StatusEffectId { get; set; }
        public float ChanceToApply { get; set; }
        
        public float StatusDamageModifier { get; set; }
        public float StatusResistModifier { get; set; }
        
        public List<string> Traits { get; set; }
        public string ProjectileId { get; set; }
    }
}
