/*
 * Weapon config: melee and implicit flags, class and subclass, ammo and grenade ids, damage, fire
 * modes, range and falloff, reload and magazine data, throw data, accuracy bonuses and traits.
 * Clone makes a copy under a new id, with deep copies of the repair ids, ammo data, fire modes and
 * allowed grenades.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class WeaponRecord : BreakableItemRecord
    {
        public override int InventorySortOrder => 2;
        public bool IsImplicit { get; set; }
        public bool IsMelee { get; set; }
        public WeaponClass WeaponClass { get; set; }
        /// <summary>
        /// RepairRecord.IsValidCategory matches this subclass against the repair subclass lists in
        /// Data.Global.
        /// </summary>
        public WeaponSubClass WeaponSubClass { get; set; }
        public string RequiredAmmo { get; set; }
        public List<string> OverrideAmmo { get; set; }
        public string DefaultAmmoId { get; set; }
        public string DefaultGrenadeId { get; set; }
        public DmgInfo Damage { get; set; }
        public List<string> Firemodes { get; set; }
        public int Range { get; set; }
        public float Falloff { get; set; }
        public int ReloadDuration { get; set; }
        public int MagazineCapacity { get; set; }
        public int MinRandomAmmoCount { get; set; }
        public int DurabilityLossOnThrow { get; set; }
        public int ThrowRange { get; set; }
        public bool MeleeCanAmputate { get; set; }
        public List<string> AllowedGrenadeIds { get; set; }
        public bool GetMeleeDamageFromCreature { get; set; }
        public float BonusAccuracy { get; set; }
        public float BonusScatterAngle { get; set; }
        public List<string> Traits { get; set; }
        public string OverrideProjectileId { get; set; }
        /// <summary>
        /// Only this class can assign these setters; otherwise the three values keep their defaults
        /// of 1, 0 and 0.
        /// </summary>
        public float FovLookAngleMult { get; private set; } = 1f;
       
        public int DotWoundsDmgBonus { get; private set; } = 0;
        public int FractureWoundDmgBonus { get; private set; } = 0;

        /// <summary>
        /// MemberwiseClone shares every reference, so the listed members get deep copies. Traits,
        /// Damage and any other reference not reassigned here stay shared with the source.
        /// </summary>
        public WeaponRecord Clone(string id)
        {
            var result = (WeaponRecord)MemberwiseClone();

            result.Id = id;
            result.RepairItemIds = SerializationHelper.MakeDeepCopy(RepairItemIds);
            result.RequiredAmmo = SerializationHelper.MakeDeepCopy(RequiredAmmo);
            result.OverrideAmmo = SerializationHelper.MakeDeepCopy(OverrideAmmo);
            result.DefaultAmmoId = SerializationHelper.MakeDeepCopy(DefaultAmmoId);
            result.DefaultGrenadeId = SerializationHelper.MakeDeepCopy(DefaultGrenadeId);
            result.Firemodes = SerializationHelper.MakeDeepCopy(Firemodes);
            result.AllowedGrenadeIds = SerializationHelper.MakeDeepCopy(AllowedGrenadeIds);
            return result;
        }
    }
}
