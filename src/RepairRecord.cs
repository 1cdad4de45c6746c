/*
 * Record for a usable, stackable, expirable repair item that restores a set amount, up to a
 * capacity. IsValidCategory decides which items it may be used on, based on RepairSpecialRule and
 * subclass lists held in Data.Global. Changing those lists changes what each repair item accepts.
 */
namespace MELLAFEN
{
    public class RepairRecord : UsableItemRecord, IStackableRecord, IAllowInVestRecord, IExpirableRecord
    {
        public override int InventorySortOrder => 13;
        public short MaxStack { get; set; }
        public RepairSpecialRule RepairSpecialRule { get; set; }
        public int RestoreAmount { get; set; }
        public int MaxCapacity { get; set; }

        /// <summary>
        /// Tries the item's record as each relevant type in turn and returns true on the first
        /// match. Anything else returns false. Example: under AllArmors, a helmet whose subclass is
        /// in RepairAllArmorsSubclasses passes; the same helmet under AllWeapons fails.
        /// </summary>
        public bool IsValidCategory(BasePickupItem item)
        {
            var rule = RepairSpecialRule;
            switch (rule)
            {
                case RepairSpecialRule.All:
                    return true;
                case RepairSpecialRule.AllArmors:
                    // Vests and backpacks pass AllArmors without any subclass check.
                    if (item.Record<VestRecord>() is not null ||
                       item.Record<BackpackRecord>() is not null)
                    {
                        return true;
                    }
                    // Helmet, ArmorRecord, leggings and boots records pass only when their
                    // ArmorSubClass is in RepairAllArmorsSubclasses.
                    var helmetRecord = item.Record<HelmetRecord>();
                    if(helmetRecord is not null && Data.Global.RepairAllArmorsSubclasses.Contains(helmetRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var armorRecord = item.Record<ArmorRecord>();
                    if(armorRecord is not null && Data.Global.RepairAllArmorsSubclasses.Contains(armorRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var leggingRecord = item.Record<LeggingsRecord>();
                    if(leggingRecord is not null && Data.Global.RepairAllArmorsSubclasses.Contains(leggingRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var bootsRecord = item.Record<BootsRecord>();
                    if(bootsRecord is not null && Data.Global.RepairAllArmorsSubclasses.Contains(bootsRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    return false;
                case RepairSpecialRule.AllWeapons:
                    // Any weapon record passes, with no subclass filter.
                    return item.Record<WeaponRecord>() != null;
                case RepairSpecialRule.AllMeleeWeapons:
                    // Needs IsMelee true and a subclass in the melee list. A melee weapon whose
                    // subclass is missing from that list is rejected.
                    var weaponRecord = item.Record<WeaponRecord>();
                    return weaponRecord != null
                           && weaponRecord.IsMelee
                           && Data.Global.RepairAllMeleeWeaponsSubclasses.Contains(weaponRecord.WeaponSubClass);
                case RepairSpecialRule.AllFirearmsWeapons:
                    var firearmsWeaponRecord = item.Record<WeaponRecord>();
                    // Mirror of the melee rule: IsMelee must be false and the subclass must be in
                    // the firearms list.
                    return firearmsWeaponRecord != null
                           && firearmsWeaponRecord.IsMelee is false
                           && Data.Global.RepairAllFirearmsWeaponsSubclasses.Contains(firearmsWeaponRecord.WeaponSubClass);
                case RepairSpecialRule.AllTechWeapons:
                    var techWeaponRecord = item.Record<WeaponRecord>();
                    // The tech and tools rules check only the subclass list, not IsMelee.
                    return techWeaponRecord != null
                           && Data.Global.RepairAllTechWeaponsSubclasses.Contains(techWeaponRecord.WeaponSubClass);
                case RepairSpecialRule.AllTools:
                    var toolsWeaponRecord = item.Record<WeaponRecord>();
                    return toolsWeaponRecord != null
                           && Data.Global.RepairAllToolsSubclasses.Contains(toolsWeaponRecord.WeaponSubClass);
                case RepairSpecialRule.AllQuasiItems:
                    // Checks the four armor record types against one armor subclass list, then
                    // weapons against a separate weapon list. Vests and backpacks are not accepted
                    // under this rule.
                    var qhelmetRecord = item.Record<HelmetRecord>();
                    if (qhelmetRecord is not null && Data.Global.RepairAllQuasiItemsArmorSubClasses.Contains(qhelmetRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var qarmorRecord = item.Record<ArmorRecord>();
                    if (qarmorRecord is not null && Data.Global.RepairAllQuasiItemsArmorSubClasses.Contains(qarmorRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var qleggingRecord = item.Record<LeggingsRecord>();
                    if (qleggingRecord is not null && Data.Global.RepairAllQuasiItemsArmorSubClasses.Contains(qleggingRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var qbootsRecord = item.Record<BootsRecord>();
                    if (qbootsRecord is not null && Data.Global.RepairAllQuasiItemsArmorSubClasses.Contains(qbootsRecord.ArmorSubClass))
                    {
                        return true;
                    }
                    var qtoolsWeaponRecord = item.Record<WeaponRecord>();
                    if (qtoolsWeaponRecord is not null && Data.Global.RepairAllQuasiItemsWeaponSubClasses.Contains(qtoolsWeaponRecord.WeaponSubClass))
                    {
                        return true;
                    }
                    return false;
                // Any rule not listed above rejects every item.
                default:
                    return false;
            }
        }
    }
}
