/*
 * Fills a properties tooltip, created through the injected TooltipFactory, with rows that describe
 * an item: a live BasePickupItem with its components, a bare item record, the secondary details
 * view, or an ammo slot. Each public Build method first creates a fresh tooltip and stores it in
 * _tooltip. The private Init helpers then append rows through _factory.AddPanelToTooltip, so the
 * order of calls inside a Build method is the order the rows appear. When a mercenary is given,
 * the item that mercenary has in the same slot is looked up, and most Init helpers then add
 * comparison values against it. Weapon figures come from the WeaponComponent when there is one,
 * otherwise from the record, its first firemode and its default or override ammo, with mercenary
 * bonuses added on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    /// <summary>
    /// Holds one tooltip at a time in _tooltip. Every Build method replaces it, so rows from
    /// separate Build calls never mix, and the private Init helpers assume a Build method has
    /// already set it before they run.
    /// </summary>
    public class ItemTooltipBuilder
    {
        /// <summary>
        /// Read only by InitDatadisk, where it is passed with _magnumCargo to
        /// ItemInteractionSystem.IsAlreadyUnlockedDatadisk to decide whether a datadisk's unlock is
        /// already owned.
        /// </summary>
        [Inject(false)]
        private readonly Mercenaries _mercenaries;

        /// <summary>
        /// Second source handed to IsAlreadyUnlockedDatadisk next to _mercenaries; it has no other
        /// reader in this class.
        /// </summary>
        [Inject(false)]
        private readonly MagnumCargo _magnumCargo;

        /// <summary>
        /// Passed to ItemInteractionSystem.GetBackpackHeight, so the backpack height shown, and the
        /// area used to compare backpacks, depends on it.
        /// </summary>
        [Inject(false)]
        private readonly Difficulty _difficulty;

        /// <summary>
        /// Its AugStationNoHealthDebuff flag is forwarded to the AddEffectsBlock calls made for
        /// augmentations and implants.
        /// </summary>
        [Inject(false)]
        private readonly MagnumProgression _magnumProgression;

        /// <summary>
        /// Used by InitTrash to ask MissionSystem whether the item is an objective of the current
        /// raid.
        /// </summary>
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        /// <summary>
        /// Supplies the current time; the expiry row shows ExpireDate minus this value.
        /// </summary>
        [Inject(false)]
        private readonly SpaceTime _spaceTime;
        
        /// <summary>
        /// Creates the tooltip and every row in it; all visible output of this class goes through
        /// the factory.
        /// </summary>
        private TooltipFactory _factory;
        /// <summary>
        /// Set at the start of every public Build method. Init helpers call ShowAdditionalBlock on
        /// it, so they must not run before a Build method has assigned it.
        /// </summary>
        private PropertiesTooltip _tooltip;

        public ItemTooltipBuilder(TooltipFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Builds the full tooltip for a live item. After the captions come the optional compare
        /// block, condition, one section per record type the item carries, repair materials,
        /// usages, stack capacity, expiry, weight and finally the price block. An item can carry
        /// several records, and each matching Is&lt;&gt; check adds its own section. Passing a
        /// mercenary turns on comparison against whatever that mercenary has in the same slot.
        /// </summary>
        public void Build(BasePickupItem item, Player player, Mercenary mercenary = null)
        {
            // A fresh tooltip on every call; nothing from an earlier Build survives into this one.
            _tooltip = _factory.BuildEmptyTooltip();
            // Both caption keys are built from the item id, as item.{Id}.name and
            // item.{Id}.shortdesc.
            _tooltip.SetCaption1(Localization.Get($"item.{item.Id}.name"), _factory.FirstLetterColor);
            _tooltip.SetCaption2(Localization.Get($"item.{item.Id}.shortdesc"));

            // Stays null without a mercenary, or when the item matches none of the slot types
            // below. Every comparison in this method and in the Init helpers is keyed on a
            // non-null equipped item or record, so null here means plain rows with no comparison
            // values.
            BasePickupItem equipedItem = null;
            if (mercenary != null)
            {
                // The else-if chain picks only the first matching slot type, so an item that is
                // both a weapon and armor is compared with the current weapon only.
                if (item.Is<WeaponRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.CurrentWeapon;
                }
                else if (item.Is<ArmorRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.ArmorSlot.First;
                }
                else if (item.Is<HelmetRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.HelmetSlot.First;
                }
                else if (item.Is<LeggingsRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.LeggingsSlot.First;
                }
                else if (item.Is<BootsRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.BootsSlot.First;
                }
                else if (item.Is<BackpackRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.BackpackSlot.First;
                }
                else if (item.Is<VestRecord>())
                {
                    equipedItem = mercenary.CreatureData.Inventory.VestSlot.First;
                }

                // Reference check: hovering the very item the mercenary wears would otherwise
                // compare it with itself and show identical values on both sides of every row.
                if (item == equipedItem)
                {
                    equipedItem = null; // if item is equiped - don't use for comparison
                }

                // The EnchantedTooltip setting gates only the separate compare block. equipedItem
                // stays set when the setting is off, so the per-row comparison values further down
                // are still drawn.
                if (equipedItem != null && SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip)
                {
                    _factory.AddCompareBlock(equipedItem);
                }
            }

            // The condition row is the first body row. The equipped item's breakable component, if
            // there is one, is passed along for the durability comparison.
            BreakableItemComponent breakable = item.Comp<BreakableItemComponent>();
            if (breakable != null)
            {
                InitBreakable(item.Record<BreakableItemRecord>(), breakable, equipedItem?.Comp<BreakableItemComponent>());
            }

            if (item.Is<TrashRecord>())
            {
                TrashRecord trash = item.Record<TrashRecord>();
                // A single-record trash item always gets its trash row; a multi-record item gets
                // it only when its class is QuestItem. The player is forwarded so InitTrash can
                // flag a raid objective.
                if (!item.IsMultiRecordItem || trash.ItemClass == ItemClass.QuestItem)
                {
                    InitTrash(item.Record<TrashRecord>(), player);
                }
            }

            // Each type check below is independent and order-sensitive: rows follow the order of
            // these blocks, and an item matching several record types receives each section.
            // Equipped records are narrowed with ?. so an absent equipped item becomes a null
            // comparison record.
            if (item.Is<WeaponRecord>())
            {
                InitWeapon(item.Record<WeaponRecord>(), item, mercenary, equipedItem);
            }

            if (item.Is<HelmetRecord>())
            {
                InitHelmet(item.Record<HelmetRecord>(), equipedItem?.Record<HelmetRecord>());
            }

            if (item.Is<ArmorRecord>())
            {
                InitArmor(item.Record<ArmorRecord>(), equipedItem?.Record<ArmorRecord>());
            }

            if (item.Is<LeggingsRecord>())
            {
                InitLeggings(item.Record<LeggingsRecord>(), equipedItem?.Record<LeggingsRecord>());
            }

            if (item.Is<BootsRecord>())
            {
                InitBoots(item.Record<BootsRecord>(), equipedItem?.Record<BootsRecord>());
            }

            if (item.Is<BackpackRecord>())
            {
                InitBackpack(item.Record<BackpackRecord>(), equipedItem?.Record<BackpackRecord>());
            }
            
            if (item.Is<VestRecord>())
            {
                InitVest(item.Record<VestRecord>(), equipedItem?.Record<VestRecord>());
            }

            // From here on the sections take the mercenary rather than an equipped item; these
            // types get no side-by-side comparison.
            if (item.Is<GrenadeRecord>())
            {
                InitGrenade(item.Record<GrenadeRecord>(), mercenary);
            }

            if (item.Is<PlaceableDeviceRecord>())
            {
                InitPlaceable(item.Record<PlaceableDeviceRecord>(), mercenary);
            }

            if (item.Is<FixationMedicineRecord>())
            {
                InitFixationMedkit(item.Record<FixationMedicineRecord>(), mercenary);
            }

            if (item.Is<ConsumableRecord>())
            {
                InitConsumable(item.Record<ConsumableRecord>(), mercenary);
            }

            if (item.Is<SkullRecord>())
            {
                InitSkull(item.Record<SkullRecord>(), mercenary);
            }

            if (item.Is<DeviceRecord>())
            {
                InitDevices(item.Record<DeviceRecord>(), mercenary);
            }

            if (item.Is<RepairRecord>())
            {
                InitRepair(item.Record<RepairRecord>());
            }

            if (item.Is<ExpGainerRecord>())
            {
                InitExpGainer(item.Record<ExpGainerRecord>(), mercenary);
            }

            if (item.Is<AugmentationRecord>())
            {
                // The augmentation and datadisk sections also receive their component, which
                // carries per-instance data such as the implant socket count or the concrete
                // unlock id.
                InitAugmentation(item.Record<AugmentationRecord>(), item.Comp<AugmentationComponent>());
            }

            if (item.Is<ImplantRecord>())
            {
                InitImplant(item.Record<ImplantRecord>(), mercenary);
            }

            if (item.Is<AmmoRecord>())
            {
                InitAmmo(item.Record<AmmoRecord>());
            }

            if (item.Is<DatadiskRecord>())
            {
                InitDatadisk(item.Record<DatadiskRecord>(), item.Comp<DatadiskComponent>());
            }

            // Repair materials come from the record, so they are listed for any item that has a
            // BreakableItemRecord, after all type sections.
            var breakableRecord = item.Record<BreakableItemRecord>();
            if (breakableRecord != null)
            {
                InitBreakableMats(breakableRecord);
            }
            
            var usable = item.Comp<UsableItemComponent>();
            if (usable != null)
            {
                // The usages row is hidden when one use costs at least the full usage value; for
                // example MaxUsageValue 10 and UsageCost 10 show nothing, while 10 and 2 show
                // CurrentUsages/MaxUsages.
                if (usable.MaxUsageValue > usable.UsageCost)
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_usages")
                        .LocalizeName("tooltip.Usages")
                        .SetValue($"{usable.CurrentUsages}{FormatHelper.WrapInColor($"/{usable.MaxUsages}", Colors.DarkYellow)}");
                }
            }
            
            // Stack capacity only for stackable items; a MaxStack of 1 means no row. The max part
            // is colored DarkYellow.
            if (item.MaxStack > 1)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_capacity")
                    .LocalizeName("tooltip.Capacity")
                    .SetValue($"{item.StackCount}{FormatHelper.WrapInColor($"/{item.MaxStack}", Colors.DarkYellow)}");
            }
            
            var expire = item.Comp<ExpireComponent>();
            // Only started timers show a row; the remaining span is ExpireDate minus the current
            // SpaceTime time, formatted as days and hours.
            if (expire != null && expire.IsStarted)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_time_round")
                    .LocalizeName("tooltip.ExpiresAfter")
                    .SetValue(FormatHelper.ToLocalizedDaysAndHours(expire.ExpireDate - _spaceTime.Time));
            }

            // Weightless items show no weight row. The comparison weight defaults to 0 when there
            // is no equipped item, but it is only drawn when one exists.
            if (item.TotalWeight > 0f)
            {
                var weight = item.TotalWeight;
                var weightComparsion = equipedItem?.TotalWeight ?? 0f;

                // Weapons use ItemInteractionSystem.CalcWeaponWeight instead of TotalWeight, and
                // the equipped weapon gets the same treatment so both sides are measured the same
                // way.
                if (item.Is<WeaponRecord>())
                {
                    weight = ItemInteractionSystem.CalcWeaponWeight(item);
                }
                
                if (equipedItem != null && equipedItem.Is<WeaponRecord>())
                {
                    weightComparsion = ItemInteractionSystem.CalcWeaponWeight(equipedItem);
                }
                
                // Compare takes the equipped weight first and this item's second, the reverse of
                // the damage and accuracy rows; scatter angle, reload duration and backpack weight
                // use the same reversed order.
                _factory.AddPanelToTooltip()
                    .SetIcon("common_weight")
                    .LocalizeName("tooltip.ItemWeight")
                    .SetValue(FormatHelper.ToWeight(weight), true)
                    .If(equipedItem != null, p => { p.SetComparsionValue(FormatHelper.ToWeight(weightComparsion))
                           .Compare(weightComparsion, weight); });
            }

            // For live items the price block goes last; BuildAdditionalInfo puts it right after
            // the captions instead.
            _factory.AddPriceBlock(item.Id);
        }

        /// <summary>
        /// Builds a tooltip from a record alone, with no instance state: durability shows as full,
        /// weapons use record and first-firemode values, and no mercenary bonuses or comparisons
        /// appear. Composite records are walked record by record, a plain ItemRecord is treated as
        /// its single record, and anything else gets only captions and price.
        /// </summary>
        public void Build(BasePickupItemRecord itemRecord)
        {
            _tooltip = _factory.BuildEmptyTooltip();
            _tooltip.SetCaption1(Localization.Get($"item.{itemRecord.Id}.name"), _factory.FirstLetterColor);
            _tooltip.SetCaption2(Localization.Get($"item.{itemRecord.Id}.shortdesc"));

            var compositeItemRecord = itemRecord as CompositeItemRecord;
            if (compositeItemRecord != null)
            {
                // Condition is placed before the per-record sections and repair materials after
                // them, mirroring the order used by the live Build.
                if (compositeItemRecord.GetRecord<BreakableItemRecord>() != null)
                {
                    InitBreakable(compositeItemRecord.GetRecord<BreakableItemRecord>());
                }
                // InitRecord runs once per contained record, so each sub-record adds its own rows
                // in the order of the composite's Records list.
                foreach (BasePickupItemRecord baseRecord in compositeItemRecord.Records)
                {
                    InitRecord(baseRecord);
                }
                if (compositeItemRecord.GetRecord<BreakableItemRecord>() != null)
                {
                    InitBreakableMats(compositeItemRecord.GetRecord<BreakableItemRecord>());
                }

                // Weight is read from the primary record only, and placeable devices get no weight
                // row here.
                var tempItemRecord = compositeItemRecord.PrimaryRecord as ItemRecord;
                if (tempItemRecord != null && tempItemRecord.Weight > 0f && !(tempItemRecord is PlaceableDeviceRecord))
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_weight")
                        .LocalizeName("tooltip.ItemWeight")
                        .SetValue(FormatHelper.ToWeight(tempItemRecord.Weight), true);
                }
            }

            else
            {
                // A non-composite record that is not an ItemRecord skips straight to the price
                // block.
                var itemRecordItem = itemRecord as ItemRecord;
                if (itemRecordItem != null)
                {
                    if (itemRecordItem is BreakableItemRecord)
                    {
                        InitBreakable(itemRecordItem as BreakableItemRecord);
                    }
                    InitRecord(itemRecordItem);
                    if (itemRecordItem is BreakableItemRecord)
                    {
                        InitBreakableMats(itemRecordItem as BreakableItemRecord);
                    }
                    // Same rule as the composite branch: a weight row only when the weight is
                    // positive and the record is not a placeable device.
                    if (itemRecordItem.Weight > 0f && !(itemRecordItem is PlaceableDeviceRecord))
                    {
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_weight")
                            .LocalizeName("tooltip.ItemWeight")
                            .SetValue(FormatHelper.ToWeight(itemRecordItem.Weight), true);
                    }
                }
            }

            _factory.AddPriceBlock(itemRecord.Id);
        }

        /// <summary>
        /// Builds the secondary details view: captions and price, then one section chosen by record
        /// type. A given record takes priority over the item for choosing the section; with no
        /// record the item's own records and components are used.
        /// </summary>
        public void BuildAdditionalInfo(BasePickupItem item, BasePickupItemRecord record, Mercenary mercenary = null)
        {
            _tooltip = _factory.BuildEmptyTooltip();
            
            // The item's id wins when both are given. With item null, record must be set, because
            // record.Id is read.
            string id = item == null? record.Id : item.Id;
            _tooltip.SetCaption1(Localization.Get($"item.{id}.name"), _factory.FirstLetterColor);
                _tooltip.SetCaption2(Localization.Get($"item.{id}.shortdesc"));
                
                _factory.AddPriceBlock(id);
            
            // A non-null record takes this branch even when an item is also passed, so component
            // data such as live traits is not read. Only composite records are handled here; any
            // other record ends with captions and price only.
            if (record != null)
            {
                var compositeItemRecord = record as CompositeItemRecord;
                if (compositeItemRecord != null)
                {
                    // Sections are exclusive: the first record type found returns, in the order
                    // weapon, ammo, armor, helmet, leggings, boots, backpack, vest.
                    if (compositeItemRecord.GetRecord<WeaponRecord>() != null)
                    {
                        InitWeaponAdditional(compositeItemRecord.GetRecord<WeaponRecord>(), null, mercenary);
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<AmmoRecord>() != null)
                    {
                        InitAmmoAdditional(compositeItemRecord.GetRecord<AmmoRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<ArmorRecord>() != null)
                    {
                        InitArmorAdditional(compositeItemRecord.GetRecord<ArmorRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<HelmetRecord>() != null)
                    {
                        InitHelmetAdditional(compositeItemRecord.GetRecord<HelmetRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<LeggingsRecord>() != null)
                    {
                        InitLeggingsAdditional(compositeItemRecord.GetRecord<LeggingsRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<BootsRecord>() != null)
                    {
                        InitBootsAdditional(compositeItemRecord.GetRecord<BootsRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<BackpackRecord>() != null)
                    {
                        InitBackpackAdditional(compositeItemRecord.GetRecord<BackpackRecord>());
                        return;
                    }
                    
                    if (compositeItemRecord.GetRecord<VestRecord>() != null)
                    {
                        InitVestAdditional(compositeItemRecord.GetRecord<VestRecord>());
                        return;
                    }
                }
            }
            else
            {
                // Item path, used only when record is null: the item is passed so the weapon
                // section can read live component traits. The order of checks and the first-match
                // return are the same as in the record branch.
                if (item.Is<WeaponRecord>())
                {
                    InitWeaponAdditional(item.Record<WeaponRecord>(), item, mercenary);
                    return;
                }

                if (item.Is<AmmoRecord>())
                {
                    InitAmmoAdditional(item.Record<AmmoRecord>(), item);
                    return;
                }
                
                if (item.Is<ArmorRecord>())
                {
                    InitArmorAdditional(item.Record<ArmorRecord>(), item);
                    return;
                }
                
                if (item.Is<HelmetRecord>())
                {
                    InitHelmetAdditional(item.Record<HelmetRecord>(), item);
                    return;
                }
                
                if (item.Is<LeggingsRecord>())
                {
                    InitLeggingsAdditional(item.Record<LeggingsRecord>(), item);
                    return;
                }

                if (item.Is<BootsRecord>())
                {
                    InitBootsAdditional(item.Record<BootsRecord>(), item);
                    return;
                }
                
                if (item.Is<BackpackRecord>())
                {
                    InitBackpackAdditional(item.Record<BackpackRecord>(), item);
                    return;
                }
                
                if (item.Is<VestRecord>())
                {
                    InitVestAdditional(item.Record<VestRecord>(), item);
                    return;
                }
            }
        }

        /// <summary>
        /// Ammo slot view: the captions come from captionId, which need not be the record's own id,
        /// while the body comes from the record via InitRecord. No price block is added.
        /// </summary>
        public void BuildAmmoSlot(BasePickupItemRecord record, string captionId)
        {
            _tooltip = _factory.BuildEmptyTooltip(false);
            _tooltip.SetCaption1(Localization.Get($"item.{captionId}.name"), _factory.FirstLetterColor);
            _tooltip.SetCaption2(Localization.Get($"item.{captionId}.shortdesc"));

            InitRecord(record);
        }

        /// <summary>
        /// Secondary view for an ammo slot. Only ammo records produce body rows; any other record
        /// leaves just the captions.
        /// </summary>
        public void BuildAmmoSlotAdditional(BasePickupItemRecord record, string captionId)
        {
            _tooltip = _factory.BuildEmptyTooltip(false);
            _tooltip.SetCaption1(Localization.Get($"item.{captionId}.name"), _factory.FirstLetterColor);
            _tooltip.SetCaption2(Localization.Get($"item.{captionId}.shortdesc"));

            var ammoRecord = record as AmmoRecord;
            if (ammoRecord != null)
            {
                InitAmmoAdditional(ammoRecord);
            }
        }

        /// <summary>
        /// Sends a bare record to the matching Init helpers, with no item, mercenary, player or
        /// equipped comparison. Every block tests independently, so a record that casts to several
        /// of these types gets each section in this order. A record matching none adds nothing.
        /// </summary>
        private void InitRecord(BasePickupItemRecord record)
        {
            {
                var innerRecord = record as WeaponRecord;
                if (innerRecord != null)
                {
                    InitWeapon(innerRecord);
                }
            }
            {
                var innerRecord = record as HelmetRecord;
                if (innerRecord != null)
                {
                    InitHelmet(innerRecord);
                }
            }
            {
                var innerRecord = record as ArmorRecord;
                if (innerRecord != null)
                {
                    InitArmor(innerRecord);
                }
            }
            {
                var innerRecord = record as LeggingsRecord;
                if (innerRecord != null)
                {
                    InitLeggings(innerRecord);
                }
            }
            {
                var innerRecord = record as BootsRecord;
                if (innerRecord != null)
                {
                    InitBoots(innerRecord);
                }
            }
            {
                var innerRecord = record as BackpackRecord;
                if (innerRecord != null)
                {
                    InitBackpack(innerRecord);
                }
            }
            {
                var innerRecord = record as VestRecord;
                if (innerRecord != null)
                {
                    InitVest(innerRecord);
                }
            }
            {
                var innerRecord = record as GrenadeRecord;
                if (innerRecord != null)
                {
                    InitGrenade(innerRecord, null);
                }
            }
            {
                var innerRecord = record as PlaceableDeviceRecord;
                if (innerRecord != null)
                {
                    InitPlaceable(innerRecord, null);
                }
            }
            {
                var innerRecord = record as FixationMedicineRecord;
                if (innerRecord != null)
                {
                    InitFixationMedkit(innerRecord, null);
                }
            }
            {
                var innerRecord = record as ConsumableRecord;
                if (innerRecord != null)
                {
                    InitConsumable(innerRecord, null);
                }
            }
            {
                var innerRecord = record as RepairRecord;
                if (innerRecord != null)
                {
                    InitRepair(innerRecord);
                }
            }
            {
                var innerRecord = record as ExpGainerRecord;
                if (innerRecord != null)
                {
                    InitExpGainer(innerRecord, null);
                }
            }
            {
                var innerRecord = record as AmmoRecord;
                if (innerRecord != null)
                {
                    InitAmmo(innerRecord);
                }
            }
            {
                var innerRecord = record as TrashRecord;
                if (innerRecord != null)
                {
                    InitTrash(innerRecord, null);
                }
            }
            {
                var innerRecord = record as SkullRecord;
                if (innerRecord != null)
                {
                    InitSkull(innerRecord, null);
                }
            }
            {
                var innerRecord = record as DeviceRecord;
                if (innerRecord != null)
                {
                    InitDevices(innerRecord, null);
                }
            }
            {
                var innerRecord = record as ImplantRecord;
                if (innerRecord != null)
                {
                    InitImplant(innerRecord, null);
                }
            }
            {
                var innerRecord = record as AugmentationRecord;
                if (innerRecord != null)
                {
                    InitAugmentation(innerRecord, null);
                }
            }
            {
                var innerRecord = record as DatadiskRecord;
                if (innerRecord != null)
                {
                    InitDatadisk(innerRecord, null);
                }
            }
        }

        /// <summary>
        /// Adds the combat rows for a weapon and, when an equipped weapon is given, comparison
        /// values next to them. It works either with the record alone (item null) or with a live
        /// item whose WeaponComponent supplies current values. The Get helpers handle both cases
        /// and return zeros or empty text for a null equipped record.
        /// </summary>
        private void InitWeapon(WeaponRecord record, BasePickupItem item = null, Mercenary mercenary = null,
            BasePickupItem equipedItem = null)
        {
            var weaponComponent = item?.Comp<WeaponComponent>();
            WeaponComponent
                eqWeaponComponent = equipedItem?.Comp<WeaponComponent>();
            WeaponRecord equipedRecord = equipedItem?.Record<WeaponRecord>();
            // Comparison needs the equipped item to have a WeaponComponent. An equipped weapon
            // without a component, or no equipped item at all, gets plain rows.
            bool hasEquiped = eqWeaponComponent != null;

            var isGrenadeLauncher = record.WeaponClass == WeaponClass.GrenadeLauncher;
            // AllowAmmoPlaceholder is switched on for both components while their values are read
            // and switched off again near the end of the method. Any new early return has to
            // switch it off as well.
            if (weaponComponent != null)
            {
                weaponComponent.AllowAmmoPlaceholder = true;
            }

            if (eqWeaponComponent != null)
            {
                eqWeaponComponent.AllowAmmoPlaceholder = true;
            }
            
            // Grenade launchers skip the damage, crit damage, accuracy and crit chance rows;
            // range, reload, ammo, fire rate and traits still follow.
            if (!isGrenadeLauncher)
            {
                var damage = GetWeaponDamage(record, weaponComponent, mercenary?.CreatureData, item);
                var equippedDamage = GetWeaponDamage(equipedRecord, eqWeaponComponent, mercenary?.CreatureData, equipedItem);

                string damageName = "tooltip.Damage";
                string damageIcon = "common_damage";
                // An empty type name, which GetWeaponDamage returns for an ammo weapon with
                // nothing loaded, keeps the generic damage label and icon. Otherwise a type name T
                // selects the keys ui.damage.T and damage_T.
                if (!string.IsNullOrEmpty(damage.typeName))
                {
                    damageName = $"ui.damage.{damage.typeName}";
                    damageIcon = $"damage_{damage.typeName}";
                }

                // Damage is compared by average damage, the per-shot midpoint times the shot
                // count, not by the min-max text, so a multi-shot weapon is compared on its total
                // output.
                _factory.AddPanelToTooltip()
                    .SetIcon(damageIcon)
                    .LocalizeName(damageName)
                    .SetValue(damage.text)
                    .If(hasEquiped, p => { p.SetComparsionValue(equippedDamage.text)
                        .Compare(damage.avgDamage, equippedDamage.avgDamage); });
                        
                _factory.AddPanelToTooltip()
                    .SetIcon("common_critdamage")
                    .LocalizeName("tooltip.CritDamage")
                    .SetValue(FormatHelper.To100Percent(damage.critDamage, false))
                    .If(hasEquiped, p => { p.SetComparsionValue(FormatHelper.To100Percent(equippedDamage.critDamage, false))
                        .Compare(damage.critDamage, equippedDamage.critDamage); });

                // The accuracy helper takes the item and mercenary; melee and ranged weapons only
                // differ in icon and label keys.
                float accuracy = GetWeaponAccuracy(record, item, mercenary);
                float eqAccuracy = GetWeaponAccuracy(equipedRecord, equipedItem, mercenary);
                _factory.AddPanelToTooltip()
                    .SetIcon(record.IsMelee ? "common_accuracy_melee" : "common_accuracy")
                    .LocalizeName(record.IsMelee ? "tooltip.MeleeAccuracy" : "tooltip.RangeAccuracy")
                    .SetValue(FormatHelper.To100Percent(accuracy, false))
                    .If(hasEquiped, p => { p.SetComparsionValue(FormatHelper.To100Percent(eqAccuracy, false))
                        .Compare(accuracy, eqAccuracy); });

                float critChance = GetWeaponCritChance(record, weaponComponent, mercenary);
                float eqCritChance = GetWeaponCritChance(equipedRecord, eqWeaponComponent, mercenary);
                _factory.AddPanelToTooltip()
                    .SetIcon("common_critchance")
                    .LocalizeName("tooltip.CritChance")
                    .SetValue(FormatHelper.To100Percent(critChance, false))
                    .If(eqWeaponComponent != null,
                        p => { p.SetComparsionValue(FormatHelper.To100Percent(eqCritChance, false))
                                .Compare(critChance, eqCritChance); });
            }

            // Ranged weapons only. The comparison needs the equipped weapon to be ranged too, and
            // its arguments go equipped first, the reverse of the damage rows.
            if (!record.IsMelee)
            {
                float scatterAngle = GetScatterAngle(record, weaponComponent, mercenary);
                float eqScatterAngle = GetScatterAngle(equipedRecord, eqWeaponComponent, mercenary);
                _factory.AddPanelToTooltip()
                    .SetIcon("common_scatterangle")
                    .LocalizeName("tooltip.ScatterAngle")
                    .SetValue($"{scatterAngle: 0.0}{'\u00B0'}")
                    .If(hasEquiped && !equipedRecord.IsMelee,
                        p => { p.SetComparsionValue($"{eqScatterAngle: 0.0}{'\u00B0'}")
                                .Compare(eqScatterAngle, scatterAngle); }); 
            }

            Vector2Int weaponRange = GetWeaponDistance(record, weaponComponent, mercenary);
            Vector2Int eqWeaponRange = GetWeaponDistance(equipedRecord, eqWeaponComponent, mercenary);
            // A range starting at 0 shows only the end; for example (0, 5) shows 5 and (2, 8)
            // shows 2-8. The equipped range text uses the same rule.
            string range = weaponRange.x == 0
                ? $"{weaponRange.y}"
                : $"{weaponRange.x}-{weaponRange.y}";
            string eqWeaponRangeText = eqWeaponRange.x == 0
                ? $"{eqWeaponRange.y}"
                : $"{eqWeaponRange.x}-{eqWeaponRange.y}";
            // Ranges of 0 or 1 show no row, and the comparison also needs the equipped range above
            // 1.
            if (weaponRange.y > 1)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_distance")
                    .LocalizeName("tooltip.WeaponMaxDistance")
                    .SetValue(range)
                    .If(hasEquiped && eqWeaponRange.y > 1,
                        p => { p.SetComparsionValue(eqWeaponRangeText)
                                .Compare(weaponRange.y, eqWeaponRange.y); }); 
            }

            // Only melee weapons that can be thrown get a throw range; the comparison also needs
            // the equipped weapon to be a throwable melee weapon.
            if (record.IsMelee && record.ThrowRange > 0)
            {
                int weaponThrowRange = GetWeaponThrowRange(record, mercenary);
                int eqWeaponThrowRange = GetWeaponThrowRange(equipedRecord, mercenary);

                _factory.AddPanelToTooltip()
                    .SetIcon("common_throwrange")
                    .LocalizeName("tooltip.ThrowRange")
                    .SetValue(weaponThrowRange.ToString()).If(
                        hasEquiped && equipedRecord.IsMelee && eqWeaponThrowRange > 0,
                        p => { p.SetComparsionValue(eqWeaponThrowRange.ToString())
                                .Compare(weaponThrowRange, eqWeaponThrowRange); }); 
            }

            // Only weapons that need ammo have a reload row.
            if (!string.IsNullOrEmpty(record.RequiredAmmo))
            {
                var reloadMod = mercenary == null ? 0 : mercenary.CreatureData.ReloadBonus;
                // The mercenary's reload bonus is added and the result is kept at least 1; for
                // example a duration of 2 with a bonus of -3 gives max(-1, 1) = 1.
                int reloadDuration = Mathf.Max(record.ReloadDuration + reloadMod, 1);
                var reload = _factory.AddPanelToTooltip()
                    .SetIcon("common_time")
                    .LocalizeName("tooltip.ReloadDuration")
                    .SetValue($"{reloadDuration} {Localization.Get("ui.label.actionpoints_short")}"); 

                // The same mercenary bonus is applied to the equipped weapon, and the comparison
                // is drawn only if that weapon also needs ammo; equipped first, like scatter
                // angle.
                if (hasEquiped && eqWeaponComponent.RequireAmmo)
                {
                    int eqReloadDuration = Mathf.Max(equipedRecord.ReloadDuration + reloadMod, 1);
                    reload.SetComparsionValue($"{eqReloadDuration} {Localization.Get("ui.label.actionpoints_short")}")
                        .Compare(eqReloadDuration, reloadDuration);
                }
            }

            // Ammo row: names the ammo in the magazine and shows current over max rounds.
            if (!string.IsNullOrEmpty(record.RequiredAmmo))
            {
                var ammoId = isGrenadeLauncher
                    ? record.DefaultGrenadeId
                    : record.DefaultAmmoId;
                
                var ammoIcon = isGrenadeLauncher
                    ? "ammo_grenade"
                    : $"ammo_{record.RequiredAmmo.ToLower()}";
                
                // A grenade launcher names its first loaded grenade, and a firearm with rounds in
                // it names its current ammo type; otherwise the record's default grenade or ammo
                // id stays.
                if (isGrenadeLauncher && item != null)
                {
                    var launcher = item.Comp<LauncherComponent>();
                    if (launcher.LoadedGrenadesIds.Count > 0)
                        ammoId = launcher.LoadedGrenadesIds[0];
                }
                else if (!isGrenadeLauncher && weaponComponent != null && weaponComponent.CurrentAmmo > 0)
                {
                    ammoId = weaponComponent.CurrentAmmoType.Id;
                }
                
                var ammo = _factory.AddPanelToTooltip()
                    .SetIcon(ammoIcon)
                    .LocalizeName($"item.{ammoId}.name");
                
                // Without a component the magazine capacity stands for both current and max, so a
                // bare record shows a full magazine.
                int currentAmmo = weaponComponent?.CurrentAmmo ?? record.MagazineCapacity;
                int maxAmmo = weaponComponent?.MaxAmmo ?? record.MagazineCapacity;
                
                ammo.SetValue($"{currentAmmo}{FormatHelper.WrapInColor($"/{maxAmmo}", Colors.DarkYellow)}");

                // When comparing, the value is rewritten with the max part in AltGreen so both
                // sides use one color; the comparison is on current rounds, not capacity.
                if (hasEquiped && eqWeaponComponent.RequireAmmo)
                {
                    int eqCurrentAmmo = eqWeaponComponent?.CurrentAmmo ?? equipedRecord.MagazineCapacity;
                    int eqMaxAmmo = eqWeaponComponent?.MaxAmmo ?? equipedRecord.MagazineCapacity;
                    
                    ammo.SetValue($"{currentAmmo}{FormatHelper.WrapInColor($"/{maxAmmo}", Colors.AltGreen)}")
                        .SetComparsionValue($"{eqCurrentAmmo}{FormatHelper.WrapInColor($"/{eqMaxAmmo}", Colors.AltGreen)}")
                        .Compare(currentAmmo, eqCurrentAmmo);
                }
            }

            // Fire or strike rate lists the distinct cast counts of the weapon's firemodes; the
            // comparison uses each weapon's maximum cast count rather than the text.
            string value = GetWeaponCastsCount(record);
            _factory.AddPanelToTooltip()
                .SetIcon(record.IsMelee ? "common_strikerate" : "common_firerate")
                .LocalizeName(record.IsMelee ? "tooltip.Strikerate" : "tooltip.Firerate")
                .SetValue(value)
                .If(hasEquiped, p =>
                {
                    p.SetComparsionValue(GetWeaponCastsCount(equipedRecord))
                        .Compare(ItemInteractionSystem.GetMaxWeaponCasts(record), ItemInteractionSystem.GetMaxWeaponCasts(equipedRecord));
                });
            
            // Both lists are taken from a shared pool and released at the very end, after
            // ShowAdditionalBlock.
            var traits = CollectionPool<List<string>, string>.Get();
            var compareTraits = CollectionPool<List<string>, string>.Get();
            
            BuildTraitLists(weaponComponent, record, traits, isGrenadeLauncher);
            // Without an equipped weapon compareTraits stays empty, so every trait of this item
            // lands in the current-only group of AddItemTraitsToTooltip.
            if (hasEquiped) BuildTraitLists(eqWeaponComponent, equipedRecord, compareTraits, isGrenadeLauncher);
            
            AddItemTraitsToTooltip(traits, compareTraits);
            
            // Pairs with the switch-on at the top; from here on the components are no longer read.
            if (weaponComponent != null)
            {
                weaponComponent.AllowAmmoPlaceholder = false;
            }
            if (eqWeaponComponent != null)
            {
                eqWeaponComponent.AllowAmmoPlaceholder = false;
            }
            // Called after all weapon rows and traits, so the additional block follows them.
            _tooltip.ShowAdditionalBlock();
            
            CollectionPool<List<string>, string>.Release(traits);
            CollectionPool<List<string>, string>.Release(compareTraits);
        }

        /// <summary>
        /// Secondary weapon view: class, subclass and tech level, then every trait with its name
        /// and description, then a damage falloff section for ranged weapons with positive falloff.
        /// </summary>
        private void InitWeaponAdditional(WeaponRecord record, BasePickupItem item = null, Mercenary mercenary = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName($"weapon.class.{record.WeaponClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_subclass")
                .LocalizeName($"weapon.subclass.{record.WeaponSubClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
            
            var weaponComponent = item?.Comp<WeaponComponent>();
            var traitIds = CollectionPool<List<string>, string>.Get();
            
            // Record path: the base traits, plus, for weapons with no RequiredAmmo, the traits of
            // the override ammo at index 0 if there is one, otherwise the default ammo.
            if (weaponComponent == null)
            {
                traitIds.AddRange(record.Traits);
                var ammoRecord = Data.Items.GetSimpleRecord<AmmoRecord>(record.DefaultAmmoId);
                var firemode = Data.Firemodes.GetRecord(record.Firemodes[0]);
                var overrideAmmo = ItemInteractionSystem.HasOverrideAmmo(record, 0)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>(record.OverrideAmmo[0])
                    : ammoRecord;
                
                // PERM: Apply ammo modifiers if possible (ie: weapons using deault ammo)
                // Please note that this is not handling firemodes perfectly, it's just a fast implementation for the moment.
                if (string.IsNullOrEmpty(record.RequiredAmmo))
                {
                    traitIds.AddRange(overrideAmmo.Traits);
                }
            }
            else
            {
                // Component path: live traits plus those of the overridden ammo, with
                // AllowAmmoPlaceholder on only while they are read.
                weaponComponent.AllowAmmoPlaceholder = true;
                foreach (ItemTrait trait in weaponComponent.Traits)
                {
                    traitIds.Add(trait.TraitId);
                }
                foreach (string trait in weaponComponent.OverridenAmmo.Traits)
                {
                    traitIds.Add(trait);
                }
                weaponComponent.AllowAmmoPlaceholder = false;
            }
            
            // Positive traits come first, then negative ones, each group in ordinal id order.
            traitIds.Sort(CompareTraitsByPolarityThenId);
            
            foreach (string traitId in traitIds)
            {
                var traitRecord = Data.ItemTraits.GetRecord(traitId);
                // Each trait takes two rows: the colored name with its icon, then its description
                // in AltGreen.
                _factory.AddPanelToTooltip()
                    .SetIcon(traitRecord.TooltipIconTag)
                    .LocalizeName($"trait.{traitId}")
                    .SetNameColor(traitRecord.IsNegative ? Colors.LightRed : Colors.Yellow);
                _factory.AddPanelToTooltip()
                    .SetMultilineName(FormatHelper.GetTraitDesc(traitId))
                    .SetNameColor(Colors.AltGreen);
            }

            CollectionPool<List<string>, string>.Release(traitIds);

            // Falloff section only for ranged weapons whose record has a positive falloff.
            if (!record.IsMelee && record.Falloff > 0)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_falloff_green")
                    .LocalizeName("tooltip.Falloff")
                    .SetNameColor(Colors.AltGreen);
                
                float falloff = record.Falloff;
                Vector2Int distance = GetWeaponDistance(record, weaponComponent, mercenary);
                if (weaponComponent != null)
                {
                    // With a component, its falloff plus the FFalloffBonus trait value is used;
                    // the record path keeps record.Falloff as is.
                    ItemTraitSystem.TryGetValue(weaponComponent.Traits, "FFalloffBonus", out float modifier);
                    falloff = weaponComponent.Falloff + modifier;
                }

                // The falloff is shown negated as a percentage of damage per tile, so a falloff of
                // 0.05 is passed as -0.05.
                _factory.AddPanelToTooltip()
                    .SetName($"{FormatHelper.To100Percent(-falloff, false)} {Localization.Get("tooltip.Damage")}{FormatHelper.WrapInColor($" / {Localization.Get("ui.label.tile")}", Colors.Red)}")
                    .SetNameColor(Colors.LightRed);

                // The falloff graph gets the start and end of the effective range together with
                // the falloff value.
                _factory.AddFalloff(distance.x, distance.y, falloff);
            }
        }
        
        /// <summary>
        /// Appends trait ids to intoList without clearing it. Without a component only the record's
        /// traits are added and ammo traits are never considered; with one, the live traits plus
        /// the overridden ammo's traits unless ignoreAmmoTraits is set.
        /// </summary>
        private void BuildTraitLists(WeaponComponent comp, WeaponRecord record, List<string> intoList, bool ignoreAmmoTraits = false)
        {
            if (comp == null)
            {
                foreach (string trait in record.Traits)
                    intoList.Add(trait);
                return;
            }
            
            foreach (ItemTrait trait in comp.Traits)
            {
                intoList.Add(trait.TraitId);
            }
            
            if (!ignoreAmmoTraits)
            {
                foreach (string trait in comp.OverridenAmmo.Traits)
                {
                    intoList.Add(trait);
                }
            }
        }
        
        /// <summary>
        /// Splits the two trait lists into shared, current-only and equipped-only groups and draws
        /// them. For example current [A, B] and equipped [B, C, D] give shared [B], current-only
        /// [A] and equipped-only [C, D]; rows then read B on both sides, A beside C, and an empty
        /// left side beside D.
        /// </summary>
        private void AddItemTraitsToTooltip(List<string> currentTraitIds, List<string> equippedTraitIds)
        {
            var sharedTraits = CollectionPool<List<string>, string>.Get();
            var currentOnlyTraits = CollectionPool<List<string>, string>.Get();
            var equippedOnlyTraits = CollectionPool<List<string>, string>.Get();

            // Membership uses List.Contains, so duplicate ids in either list are kept as separate
            // entries.
            foreach (string traitId in currentTraitIds)
            {
                if (equippedTraitIds.Contains(traitId))
                    sharedTraits.Add(traitId);
                else
                    currentOnlyTraits.Add(traitId);
            }

            foreach (string traitId in equippedTraitIds)
            {
                if (!currentTraitIds.Contains(traitId))
                    equippedOnlyTraits.Add(traitId);
            }

            sharedTraits.Sort(CompareTraitsByPolarityThenId);
            currentOnlyTraits.Sort(CompareTraitsByPolarityThenId);
            equippedOnlyTraits.Sort(CompareTraitsByPolarityThenId);

            // Shared traits are drawn with their name and also the comparison icon, marking that
            // both weapons have them.
            foreach (string traitId in sharedTraits)
            {
                var traitRecord = Data.ItemTraits.GetRecord(traitId);
                _factory.AddPanelToTooltip()
                    .SetIcon(traitRecord.TooltipIconTag)
                    .LocalizeName($"trait.{traitId}")
                    .SetNameColor(traitRecord.IsNegative ? Colors.LightRed : Colors.Yellow)
                    .DrawCompareIcon(traitRecord.TooltipIconTag);
            }

            // The unique groups are zipped by index, so the number of rows is the length of the
            // longer group.
            int maxUnique = Math.Max(currentOnlyTraits.Count, equippedOnlyTraits.Count);
            for (int i = 0; i < maxUnique; i++)
            {
                // The shorter side yields null, which leaves that half of the row empty.
                string leftTrait = i < currentOnlyTraits.Count ? currentOnlyTraits[i] : null;
                string rightTrait = i < equippedOnlyTraits.Count ? equippedOnlyTraits[i] : null;

                var panel = _factory.AddPanelToTooltip();
                if (!string.IsNullOrEmpty(leftTrait))
                {
                    var record = Data.ItemTraits.GetRecord(leftTrait);
                    panel.SetIcon(record.TooltipIconTag)
                        .LocalizeName($"trait.{leftTrait}")
                        .SetNameColor(record.IsNegative ? Colors.LightRed : Colors.Yellow);
                }

                if (!string.IsNullOrEmpty(rightTrait))
                {
                    var record = Data.ItemTraits.GetRecord(rightTrait);
                    panel.DrawCompareIcon(record.TooltipIconTag);
                }
            }

            CollectionPool<List<string>, string>.Release(sharedTraits);
            CollectionPool<List<string>, string>.Release(currentOnlyTraits);
            CollectionPool<List<string>, string>.Release(equippedOnlyTraits);
        }
        
        /// <summary>
        /// Sort comparer for trait ids, used with List.Sort.
        /// </summary>
        private int CompareTraitsByPolarityThenId(string a, string b)
        {
            ItemTraitRecord recordA = Data.ItemTraits.GetRecord(a);
            ItemTraitRecord recordB = Data.ItemTraits.GetRecord(b);
            
            // bool.CompareTo ranks false before true, so positive traits sort before negative
            // ones.
            int polarityComparison = recordA.IsNegative.CompareTo(recordB.IsNegative);
            if (polarityComparison != 0)
            {
                return polarityComparison;
            }
            
            // Ordinal comparison keeps the order independent of culture.
            return string.Compare(a, b, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Single trait row used by InitAmmo; negative traits are colored Red here, while the other
        /// trait rows in this class use LightRed.
        /// </summary>
        private void AddItemTraitToTooltip(string id)
        {
            var record = Data.ItemTraits.GetRecord(id);
            _factory.AddPanelToTooltip()
                .SetIcon(record.TooltipIconTag)
                .LocalizeName($"trait.{id}")
                .SetNameColor(record.IsNegative ? Colors.Red : Colors.Yellow);
        }

        /// <summary>
        /// Returns accuracy as a fraction. A null record gives 0, which is what an absent equipped
        /// weapon is measured with.
        /// </summary>
        private float GetWeaponAccuracy(WeaponRecord record, BasePickupItem item, Mercenary merc)
        {
            if (record == null)
            {
                return 0f;
            }

            // With both a mercenary and an item, the creature computes the normalized accuracy for
            // that item, melee or ranged.
            if (merc != null && item != null)
            {
                if (record.IsMelee)
                {
                    return merc.CreatureData.GetMeleeAccuracyNorm(item);
                }
                
                return merc.CreatureData.GetRangeAccuracyNorm(item);
            }

            // Record path: first firemode's accuracy plus the record's bonus. The ammo multiplier
            // applies only when RequiredAmmo is empty, taken from the override ammo if
            // HasOverrideAmmo reports one, otherwise from the default ammo. Example: 0.6 plus a
            // bonus of 0.1 with AccuracyMult 1.2 gives 0.84. The record must list at least one
            // firemode.
            if (item == null)
            {
                var defaultAmmoRecord = Data.Items.GetSimpleRecord<AmmoRecord>(record.DefaultAmmoId);
                var firemodeRecord = Data.Firemodes.GetRecord(record.Firemodes[0]);
                var ammoRecord = ItemInteractionSystem.HasOverrideAmmo(record, 0)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>(record.OverrideAmmo[0])
                    : defaultAmmoRecord;

                var accuracy = firemodeRecord.Accuracy + record.BonusAccuracy;
                if (string.IsNullOrEmpty(record.RequiredAmmo)) accuracy *= ammoRecord.AccuracyMult;
                return accuracy;
            }

            // Item without a mercenary: the component's accuracy times the overridden ammo's
            // multiplier; the item is expected to carry a WeaponComponent here.
            var weaponComponent = item.Comp<WeaponComponent>();
            return weaponComponent.Accuracy * weaponComponent.OverridenAmmo.AccuracyMult;
        }

        /// <summary>
        /// The component's crit chance replaces the record's, then the mercenary's bonus is added.
        /// Example: record 0.05, component 0.10, mercenary bonus 0.05 gives 0.15. A null record
        /// with no component starts at 0.
        /// </summary>
        private float GetWeaponCritChance(WeaponRecord record, WeaponComponent comp, Mercenary merc)
        {
            float chance = record?.Damage.critChance ?? 0f;
            if (comp != null)
            {
                chance = comp.Damage.critChance;
            }

            if (merc != null)
            {
                chance += merc.CreatureData.GetCritChanceBonus();
            }
            
            // Add merc-specific perk bonuses (not for comp as it's permanent)
            if (record != null && record.IsImplicit && merc != null)
            {
                chance += PerkSystem.GetPerkParameterSumFloat(merc.CreatureData, "FBarehandCritChance");
            }

            return chance;
        }

        /// <summary>
        /// Record throw range plus the mercenary's melee throw range bonus; 0 for a null record.
        /// </summary>
        private int GetWeaponThrowRange(WeaponRecord record, Mercenary merc)
        {
            if (record == null)
            {
                return 0;
            }

            if (merc != null)
            {
                return record.ThrowRange + merc.CreatureData.GetMeleeThrowRangeBonus();
            }

            return record.ThrowRange;
        }

        /// <summary>
        /// Returns (start, end) of the weapon's range. The record path starts at 0; a component
        /// supplies its effective range start and its range. Only ranged weapons get the
        /// mercenary's firearm range bonus, added to the end.
        /// </summary>
        private Vector2Int GetWeaponDistance(WeaponRecord record, WeaponComponent comp, Mercenary merc)
        {
            if (record == null)
            {
                return Vector2Int.zero;
            }

            int from = 0;
            int to = record.Range;

            if (comp != null)
            {
                from = comp.EffectiveRangeStarts;
                to = comp.Range;
            }

            if (merc != null && !record.IsMelee)
            {
                to += merc.CreatureData.GetFirearmRangeBonus(record);
            }

            return new Vector2Int(from, to);
        }

        /// <summary>
        /// Component path: the component's angle times the mercenary's multiplier. Record path:
        /// first firemode angle plus the record bonus, times the ammo ScatterMult only when
        /// RequiredAmmo is empty; the mercenary multiplier is not applied on this path.
        /// </summary>
        private float GetScatterAngle(WeaponRecord record, WeaponComponent comp, Mercenary merc)
        {
            if (record == null)
            {
                return 0f;
            }

            float angle = 0f;

            if (comp != null)
            {
                angle = comp.ScatterAngle;
                if (merc != null)
                    angle *= merc.CreatureData.GetScatterAngleMult(record);
            }
            else
            {
                var defaultAmmoRecord = Data.Items.GetSimpleRecord<AmmoRecord>(record.DefaultAmmoId);
                var firemodeRecord = Data.Firemodes.GetRecord(record.Firemodes[0]);
                var ammoRecord = ItemInteractionSystem.HasOverrideAmmo(record, 0)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>(record.OverrideAmmo[0])
                    : defaultAmmoRecord;

                angle = firemodeRecord.ScatterAngle + record.BonusScatterAngle;
                if (string.IsNullOrEmpty(record.RequiredAmmo)) angle *= ammoRecord.ScatterMult;
            }

            return angle;
        }

        /// <summary>
        /// Returns per-shot min and max damage, crit damage, average total damage, display text and
        /// damage type name. The base comes from the component when there is one, otherwise from
        /// the record with ammo overrides for weapons without RequiredAmmo. Creature melee damage,
        /// damage multipliers and crit bonuses are added only when creatureData is given.
        /// </summary>
        private (int minDamage
            , int maxDamage
            , float critDamage
            , float avgDamage
            , string text
            , string typeName) GetWeaponDamage(WeaponRecord record, WeaponComponent weaponComp,
                CreatureData creatureData, BasePickupItem item)
        {
            // A null record yields zeros and empty strings, so a comparison against nothing shows
            // blank text and an average of 0.
            if (record == null)
            {
                return (0, 0, 0, 0, string.Empty, string.Empty); 
            }
            
            DmgInfo dmgInfo = record.Damage;
            float dmgMultiplier = 1f;
            int casts = 0;
            string typeName = record.Damage.damage;

            // Record path: the damage multiplier stays 1, and casts stays 0 unless the ammo
            // override below sets it.
            if (weaponComp == null)
            {
                var defaultAmmoRecord = Data.Items.GetSimpleRecord<AmmoRecord>(record.DefaultAmmoId);
                var overrideAmmo = ItemInteractionSystem.HasOverrideAmmo(record, 0)
                    ? Data.Items.GetSimpleRecord<AmmoRecord>(record.OverrideAmmo[0])
                    : defaultAmmoRecord;
                
                // The type name is taken before the ammo override, so the label keeps the weapon's
                // own damage type.
                typeName = dmgInfo.damage;
                
                // PERM: Apply ammo modifiers if possible (ie: weapons using deault ammo)
                // Please note that this is not handling firemodes perfectly, it's just a fast implementation for the moment.
                if (string.IsNullOrEmpty(record.RequiredAmmo))
                {
                    // For weapons without RequiredAmmo the ammo's damage type, crit chance and
                    // casts per shot replace the weapon's values.
                    dmgInfo.damage = overrideAmmo.DmgType;
                    dmgInfo.critChance = overrideAmmo.DmgCritChance;
                    casts = overrideAmmo.BulletCastsPerShot;
                }
            }
            else
            {
                // Component path: its damage, casts per shot, and, with a creature, the creature's
                // overall melee or ranged damage multiplier for this item.
                dmgInfo = weaponComp.Damage;
                typeName = dmgInfo.damage;
                casts = weaponComp.BulletCastsPerShot;
                
                if (creatureData != null)
                    dmgMultiplier = weaponComp.Melee
                        ? creatureData.OverallMeleeDamageMult(item)
                        : creatureData.OverallRangeDamageMult(item);

                // An ammo weapon with an empty magazine reports no type name, which makes
                // InitWeapon fall back to the generic damage label.
                if (weaponComp.RequireAmmo && weaponComp.CurrentAmmo == 0)
                {
                    typeName = string.Empty;
                }
            }

            float critDamage = dmgInfo.critDmg;
            int minDamage = dmgInfo.minDmg;
            int maxDamage = dmgInfo.maxDmg;

            // Melee weapons add the creature's own melee damage. Weapons flagged
            // GetMeleeDamageFromCreature instead take the creature's melee min, max and crit
            // damage outright.
            if (record.IsMelee && creatureData != null)
            {
                minDamage += creatureData.MeleeDamage.minDmg;
                maxDamage += creatureData.MeleeDamage.maxDmg;
                if (record.GetMeleeDamageFromCreature)
                {
                    minDamage = creatureData.MeleeDamage.minDmg;
                    maxDamage = creatureData.MeleeDamage.maxDmg;
                    critDamage = creatureData.MeleeDamage.critDmg;
                }
            }

            // Creature crit damage bonus plus the sum of the FBarehandCritDmg perk parameter;
            // unlike GetWeaponCritChance, this sum is added without an IsImplicit check.
            if (creatureData != null)
            {
                critDamage += creatureData.GetCritDamageBonus();
                // Implicit weapons uses own implicit trait + creature overall crit dmg bonuses
                // Oddly/implicitly, barehand effects do not synergize with Ultimate effects, instead they use only Ultimate effects own properties but do use basic implicit melee bonuses.
                critDamage += PerkSystem.GetPerkParameterSumFloat(creatureData, "FBarehandCritDmg");
            }

            // The multiplier applies after the melee additions: min 10 and max 20 with a
            // multiplier of 1.2 become 12 and 24.
            minDamage = Mathf.RoundToInt(minDamage * dmgMultiplier);
            maxDamage = Mathf.RoundToInt(maxDamage * dmgMultiplier);

            // Multi-shot ranged weapons show per-shot damage: 12-24 with 4 casts becomes 3-6, and
            // the text reads 3-6 x 4.
            if (casts > 1 && !record.IsMelee)
            {
                var multi = 1f / casts;
                minDamage = Mathf.RoundToInt(minDamage * multi);
                maxDamage = Mathf.RoundToInt(maxDamage * multi);
            }

            // Average is the midpoint times casts: lerp(3, 6, 0.5) = 4.5, times 4 gives 18.
            // InitWeapon compares this figure, not the text.
            float avgDamage = Mathf.Lerp(minDamage, maxDamage, 0.5f) * casts;
            string damageText = casts > 1
                ? $"{minDamage}-{maxDamage} x {casts}"
                : $"{minDamage}-{maxDamage}";

            return (minDamage, maxDamage, critDamage, avgDamage, damageText, typeName);
        }

        /// <summary>
        /// Joins the distinct cast counts of all firemodes in ascending order; counts 1, 3 and 1
        /// give 1-3, and a single firemode with 1 gives 1.
        /// </summary>
        private string GetWeaponCastsCount(WeaponRecord record)
        {
            var uniqueCasts = CollectionPool<List<int>, int>.Get();
            foreach (string firemodeId in record.Firemodes)
            {
                var firemode = Data.Firemodes.GetRecord(firemodeId);
                if (!uniqueCasts.Contains(firemode.WeaponCastsCount))
                {
                    uniqueCasts.Add(firemode.WeaponCastsCount);
                }
            }

            var value = string.Join("-", uniqueCasts.OrderBy(t => t));
            CollectionPool<List<int>, int>.Release(uniqueCasts);
            return value;
        }

        /// <summary>
        /// Describes an ammo type without a weapon: damage type or inherit note, pellets per shot,
        /// each modifier that differs from neutral, trait rows, and the additional block only when
        /// there are traits.
        /// </summary>
        private void InitAmmo(AmmoRecord ammoRecord)
        {
            // Charge-only ammo shows an inherit-damage row instead of its own damage type, and an
            // inherit-params row after the modifiers.
            if (ammoRecord.IsChargeOnly)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("trait_inherit_damage")
                    .LocalizeName("tooltip.inherit_damage")
                    .SetNameColor(Colors.Yellow);
            }
            else
            {
                _factory.AddPanelToTooltip()
                    .SetIcon($"damage_{ammoRecord.DmgType}")
                    .LocalizeName($"ui.damage.{ammoRecord.DmgType}");
            }
            
            // The pellet row appears only for more than one bullet per shot.
            if (ammoRecord.BulletCastsPerShot > 1)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_fragments")
                    .LocalizeName("tooltip.BulletsPerShot")
                    .SetValue(FormatHelper.ToInt(ammoRecord.BulletCastsPerShot, false));
            }
            
            // Multipliers are shown as their distance from 1, so DamageMult 1.15 is passed as 0.15
            // and 0.8 as -0.2 with red styling; values within Mathf.Epsilon of 1 show no row.
            if (Math.Abs(ammoRecord.DamageMult - 1f) > Mathf.Epsilon)
            {
                bool isNegative = ammoRecord.DamageMult < 1f;
                _factory.AddPanelToTooltip()
                    .SetIcon(isNegative ? "common_damage_red" : "common_damage")
                    .LocalizeName("tooltip.damage_modifier")
                    .SetValue(
                        FormatHelper.To100Percent(ammoRecord.DamageMult - 1f, true))
                    .If(isNegative, p => { p.SetTextColor(Colors.LightRed); });
            }

            // Crit chance is an additive bonus, shown directly and red when negative.
            if (ammoRecord.DmgCritChance != 0)
            {
                bool isNegative = ammoRecord.DmgCritChance < 0f;
                _factory.AddPanelToTooltip()
                    .SetIcon(isNegative ? "common_critchance_red" : "common_critchance")
                    .LocalizeName("tooltip.critchance_modifier")
                    .SetValue(
                        FormatHelper.To100Percent(ammoRecord.DmgCritChance, true))
                    .If(isNegative, p => { p.SetTextColor(Colors.LightRed); });
            }
            
            if (Math.Abs(ammoRecord.AccuracyMult - 1f) > Mathf.Epsilon)
            {
                bool isNegative = ammoRecord.AccuracyMult < 1f;
                _factory.AddPanelToTooltip()
                    .SetIcon(isNegative ? "common_accuracy_red" : "common_accuracy")
                    .LocalizeName("tooltip.accuracy_modifier")
                    .SetValue(
                        FormatHelper.To100Percent(ammoRecord.AccuracyMult - 1f, true))
                    .If(isNegative, p => { p.SetTextColor(Colors.LightRed); });
            }

            if (ammoRecord.RangeBonus != 0)
            {
                bool isNegative = ammoRecord.RangeBonus < 0;
                _factory.AddPanelToTooltip()
                    .SetIcon(isNegative ? "common_distance_red" : "common_distance")
                    .LocalizeName("tooltip.distance_modifier")
                    .SetValue(
                        FormatHelper.ToInt(ammoRecord.RangeBonus, true))
                    .If(isNegative, p => { p.SetTextColor(Colors.LightRed); });
            }

            // For scatter a multiplier above 1 is the bad case, so red styling is keyed on
            // ScatterMult > 1, the opposite of the other multipliers.
            if (Math.Abs(ammoRecord.ScatterMult - 1f) > Mathf.Epsilon)
            {
                bool isNegative = ammoRecord.ScatterMult > 1f;
                _factory.AddPanelToTooltip()
                    .SetIcon(isNegative ? "common_scatterangle_red" : "common_scatterangle")
                    .LocalizeName("tooltip.scatter_modifier")
                    .SetValue(
                        FormatHelper.To100Percent(ammoRecord.ScatterMult - 1f, true))
                    .If(isNegative, p => { p.SetTextColor(Colors.LightRed); });
            }

            if (ammoRecord.IsChargeOnly)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("trait_inherit_params")
                    .LocalizeName("tooltip.inherit_params")
                    .SetNameColor(Colors.Yellow);
            }

            foreach (var trait in ammoRecord.Traits)
            {
                AddItemTraitToTooltip(trait);
            }
            // The additional block is shown only when at least one trait row was added.
            if (ammoRecord.Traits.Count > 0) _tooltip.ShowAdditionalBlock();
        }

        /// <summary>
        /// Secondary ammo view: the record's traits, sorted with positives first, each with a name
        /// row and a description row; the item argument is not read.
        /// </summary>
        private void InitAmmoAdditional(AmmoRecord record, BasePickupItem item = null)
        {
            var traitIds = CollectionPool<List<string>, string>.Get();
            
            traitIds.AddRange(record.Traits);
            
            traitIds.Sort(CompareTraitsByPolarityThenId);
            
            foreach (string traitId in traitIds)
            {
                var traitRecord = Data.ItemTraits.GetRecord(traitId);
                _factory.AddPanelToTooltip()
                    .SetIcon(traitRecord.TooltipIconTag)
                    .LocalizeName($"trait.{traitId}")
                    .SetNameColor(traitRecord.IsNegative ? Colors.LightRed : Colors.Yellow);
                _factory.AddPanelToTooltip()
                    .SetMultilineName(FormatHelper.GetTraitDesc(traitId))
                    .SetNameColor(Colors.AltGreen);
            }

            CollectionPool<List<string>, string>.Release(traitIds);
        }

        /// <summary>
        /// Augmentation rows: a tag row, the socket count when the component has sockets, then the
        /// aggregated bonus and penalty effects of all wound slots the augmentation covers.
        /// </summary>
        private void InitAugmentation(AugmentationRecord record, AugmentationComponent augComponent)
        {
            _factory.AddPanelToTooltip()
                .SetIcon(record.TooltipIconTag)
                .LocalizeName($"tooltip.{record.TooltipIconTag}")
                .SetNameColor(Colors.Yellow);
            
            // Each wound slot id is resolved to its record before aggregation; the bonus and
            // penalty effects are aggregated separately.
            var slotRecords = record.WoundSlotIds
                .Select(id => Data.WoundSlots.GetRecord(id))
                .ToArray();
            
            var myBuffs = WoundSystem.AggregateWoundEffects(slotRecords, r => r.ImplicitBonusEffects);
            var myDebuffs = WoundSystem.AggregateWoundEffects(slotRecords, r => r.ImplicitPenaltyEffects);
            
            // Without a component, as in record-only tooltips, the count is 0 and the socket row
            // is left out.
            int socketsCount = augComponent?.GetImplantSocketsCount() ?? 0;
            if (socketsCount > 0)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_implant_sockets")
                    .LocalizeName("tooltip.ImplantSockets")
                    .SetNameColor(Colors.AltGreen)
                    .SetValue(FormatHelper.FormatValue(socketsCount, EffectViewShowValueFormat.Raw))
                    .OffsetRight(15);
            }

            _factory.AddEffectsBlock(myBuffs, myDebuffs, true, true, _magnumProgression.AugStationNoHealthDebuff);
        }

        /// <summary>
        /// Implant rows: the nature types it fits, its slot type, the cooldown for active implants,
        /// its bonus and penalty effects, and for active implants the perk description.
        /// </summary>
        private void InitImplant(ImplantRecord record, Mercenary mercenary)
        {
            if (record.NatureTypes.Count > 0)
            {
                // Nature types are localized in short form and joined with commas into one
                // multiline row.
                var type = string.Join(", ", record.NatureTypes.Select(e => Localization.Get($"woundslot.nature.{e}.short")));
                _factory.AddPanelToTooltip()
                    .SetIcon("common_categories")
                    .SetMultilineName(type)
                    .SetNameColor(Colors.AltGreen);
            }
            
            _factory.AddPanelToTooltip()
                .SetIcon("aug_implant_type")
                .LocalizeName($"tooltip.implant_{record.SlotType}")
                .SetNameColor(Colors.Yellow);

            if (record.IsActive)
            {
                // Active implants read their cooldown from the perk whose id equals the implant's
                // id; a missing perk or a zero ICooldown hides the row.
                PerkRecord perkRecord = Data.Perks.GetRecord(record.Id);
                int baseCooldown = perkRecord?.Get("ICooldown").IntVal ?? 0;
                if (baseCooldown != 0)
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_time")
                        .LocalizeName("tooltip.ReloadDuration")
                        .SetValue($"{baseCooldown} {Localization.Get("ui.label.turns")}");
                }
            }
            
            _factory.AddEffectsBlock(record.ImplicitBonusEffects, record.ImplicitPenaltyEffects, true, true, _magnumProgression.AugStationNoHealthDebuff);

            // The perk description goes after the effects block; a missing perk ends the method
            // without it.
            if (record.IsActive)
            {
                var perkRecord = Data.Perks.GetRecord(record.Id);
                if (perkRecord == null)
                    return;
                _factory.AddPanelToTooltip()
                    .SetMultilineName(FormatHelper.GetPerkDesc(perkRecord.Id))
                    .SetNameColor(Colors.DarkYellow);
            }
        }
        
        /// <summary>
        /// Stats of the creature a placeable device spawns: health, melee and ranged accuracy, and
        /// summed resistances. It uses the mob class named by TargetObjectId and the mob's first
        /// body type.
        /// </summary>
        private void InitAlly(PlaceableDeviceRecord record, Mercenary mercenary)
        {
            var mob = Data.MobClasses.GetRecord(record.TargetObjectId);
            var body = Data.BodyTypes.GetRecord(mob.BodyTypes[0]);
            var dmgMult = mercenary == null
                ? 1f
                : mercenary.CreatureData.GetTurretDamageMult();
            // Without a mercenary there is no turret health bonus; with one, it is added to the
            // health total.
            int hpReward = mercenary == null
                ? 0
                : mercenary.CreatureData.GetTurretHealth();

            // Accuracy is the body value plus the mob's modifier, for melee and ranged separately.
            float meleeAccuracy = body.MeleeAccuracy + mob.MeleeAccuracyMod;
            float rangeAccuracy = body.RangeAccuracy + mob.RangeAccuracyMod;

            _factory.AddPanelToTooltip()
                .SetIcon("common_ally_yellow")
                .LocalizeName("tooltip.Ally")
                .SetNameColor(Colors.Yellow);
            // Health is body health plus the mob's modifier plus the mercenary bonus; for example
            // 100 + 20 + 15 shows 135.
            _factory.AddPanelToTooltip()
                .SetIcon("common_health_green")
                .LocalizeName("tooltip.Health")
                .SetNameColor(Colors.AltGreen)
                .SetValue((body.Health + mob.HealthMod + hpReward).ToString())
                .OffsetRight(15);

            _factory.AddPanelToTooltip()
                .SetIcon("common_accuracy_melee_green")
                .LocalizeName("tooltip.MeleeAccuracy")
                .SetNameColor(Colors.AltGreen)
                .SetValue(FormatHelper.To100Percent(meleeAccuracy, false))
                .OffsetRight(15);
            _factory.AddPanelToTooltip()
                .SetIcon("common_accuracy_green")
                .LocalizeName("tooltip.RangeAccuracy")
                .SetNameColor(Colors.AltGreen)
                .SetValue(FormatHelper.To100Percent(rangeAccuracy, false))
                .OffsetRight(15);

            // Seeds one zero entry per damage type that has exactly one resist type; the sheets
            // summed below then add onto these entries.
            var resists = CollectionPool<List<DmgResist>, DmgResist>.Get();
            foreach (var dmgType in Data.DamageTypes.Records)
            {
                if (dmgType.ResistTypes.Count == 1)
                {
                    resists.Add(new DmgResist {damage = dmgType.Id});
                }
            }

            // Body sheet first, then the mob's modifier sheet, both summed into the same pooled
            // list.
            DamageSystem.SumResistSheets(resists, body.ResistSheet);
            DamageSystem.SumResistSheets(resists, mob.ResistMod);
            // The rounded total decides whether the resistance row and per-type block appear; a
            // total of 0 or less hides both.
            int summarizeResist = Mathf.RoundToInt(resists.Sum(r => r.resistPercent));

            if (summarizeResist > 0)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_shield_green")
                    .LocalizeName("tooltip.Resistances")
                    .SetNameColor(Colors.AltGreen)
                    .SetValue(summarizeResist.ToString())
                    .OffsetRight(15);
                _factory.BeginResistsBlock();
                _factory.OffsetLeftResistsBlock(15);
                foreach (DmgResist resist in resists)
                {
                    _factory.AddResist(resist.damage, resists);
                }

                _factory.EndResistsBlock();
            }

            CollectionPool<List<DmgResist>, DmgResist>.Release(resists);
        }

        /// <summary>
        /// Fixation medkit rows: nature types, wound fix duration, wound heal chance (one overall
        /// row or a per-type block), then health, pain, Qmorphos and status effects.
        /// </summary>
        private void InitFixationMedkit(FixationMedicineRecord record, Mercenary mercenary)
        {
            if (record.NatureTypes.Count > 0)
            {
                var type = string.Join(", ", record.NatureTypes.Select(e => Localization.Get($"woundslot.nature.{e}.short")));
                _factory.AddPanelToTooltip()
                    .SetIcon("common_categories")
                    .SetMultilineName(type)
                    .SetNameColor(Colors.AltGreen);
            }
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_bandage")
                .LocalizeName("tooltip.FixWound")
                .SetValue($"{record.FixResolutionTurns} {Localization.Get("ui.label.turns")}");

            // An all entry replaces the per-type block with one row: its chance plus the global
            // default resolution chance.
            if (record.HealWoundChances.TryGetValue("all", out float healAllWoundChance))
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("trait_heal_any_wounds")
                    .LocalizeName("tooltip.HealAnyWounds")
                    .SetValue(FormatHelper.To100Percent(healAllWoundChance + Data.Global.WoundDefaultResolutionChance, false))
                    .SetTextColor(Colors.Yellow);
            }
            else
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_heal_wound")
                    .LocalizeName("tooltip.HealWoundChance")
                    .SetNameColor(Colors.AltGreen);
                // Per-type chances are turned into resolution chances through WoundSystem, taking
                // the mercenary's effects into account when one is given.
                InitHealWoundChancesProperty(record.HealWoundChances, true, mercenary?.CreatureData);
            }
            
            // Health and pain get a per-turn suffix when the medkit works over several turns.
            AddHealthProperty(record.HealthValue, record.FixResolutionTurns > 0);
            AddPainProperty(record.PainValue, record.FixResolutionTurns > 0);
            AddQmorphProperty(record.QmorphosValue);
            InitStatusEffectsProperties(record.EffectChance, record.EffectProgression, mercenary?.CreatureData);
        }

        /// <summary>
        /// Consumable rows: the drug row, wound fixing, wound heal bonuses, starvation, max health,
        /// health, pain, Qmorphos, status effects, and the recognized buffs.
        /// </summary>
        private void InitConsumable(ConsumableRecord record, Mercenary mercenary)
        {
            // Pills and syringes share one row. The duration is shown only when it is
            // positive.
            switch (record.ItemClass)
            {
                case ItemClass.Pills:
                case ItemClass.Syringe:
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_pills")
                        .LocalizeName("tooltip.GeneralActionDrugs")
                        .If(record.Duration > 0,
                            p => { p.SetValue($"{record.Duration} {Localization.Get("ui.label.turns")}"); });
                    break;
            }

            // Shown whenever any fix-all chance exists; the value displayed is the consumable's
            // Duration, not the chance.
            if (record.FixAllWoundsChance > 0f)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("trait_fix_all_wounds")
                    .LocalizeName("tooltip.FixAllWounds")
                    .SetValue($"{record.Duration} {Localization.Get("ui.label.turns")}")
                    .SetTextColor(Colors.Yellow);
            }

            // An all entry gives one overall row, shown only when its value differs from 0 by more
            // than Mathf.Epsilon; otherwise per-type bonus rows follow.
            if (record.FixWeights.Count > 0)
            {
                if (record.FixWeights.TryGetValue("all", out float healAllWoundChance))
                {
                    if (Mathf.Abs(healAllWoundChance) > Mathf.Epsilon)
                        _factory.AddPanelToTooltip()
                            .SetIcon("trait_heal_any_wounds")
                            .LocalizeName("tooltip.HealAnyWounds")
                            .SetValue(FormatHelper.To100Percent(healAllWoundChance + Data.Global.WoundDefaultResolutionChance,
                                false))
                            .SetTextColor(Colors.Yellow);
                }
                else
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_heal_wound")
                        .LocalizeName("tooltip.HealWoundChanceBonus")
                        .SetNameColor(Colors.AltGreen);
                    // Unlike the medkit, the raw weights are shown without converting them to
                    // resolution chances.
                    InitHealWoundChancesProperty(record.FixWeights, false);
                }
            }

            // The restored amount is adjusted for the mercenary when one is given.
            if (record.StarvationValue != 0)
            {
                int starvationValue = record.StarvationValue;

                if (mercenary != null)
                {
                    starvationValue = MercenarySystem.GetStarvationRestoreValue(mercenary, starvationValue);
                }
                
                // Red styling follows the sign of the record's own value, not the adjusted one.
                _factory.AddPanelToTooltip()
                    .SetIcon("common_food")
                    .LocalizeName("tooltip.RestoreStarvation")
                    .SetValue(FormatHelper.WrapInCal(starvationValue))
                    .If(record.StarvationValue < 0, (p) =>
                    {
                        p.SetTextColor(Colors.LightRed)
                            .SetIcon("common_food_red");
                    });
            }

            // Max health change, red when negative.
            if (record.MaxHealthValue != 0)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_health")
                    .LocalizeName("tooltip.IncreaseMaxHealth")
                    .SetValue(FormatHelper.AddPlusPrefix(record.MaxHealthValue))
                    .If(record.MaxHealthValue < 0, (p) =>
                    {
                        p.SetTextColor(Colors.LightRed)
                            .SetIcon("common_health_red");
                    });
            }

            // Per-turn suffix when the consumable has a positive duration.
            AddHealthProperty(record.HealthValue, record.Duration > 0);
            AddPainProperty(record.PainValue, record.Duration > 0);
            AddQmorphProperty(record.QmorphosValue);
            InitStatusEffectsProperties(record.EffectChance, record.EffectProgression, mercenary?.CreatureData);

            // Only the cannibalism and intoxication buffs produce rows; any other key is ignored.
            foreach (var buff in record.Buffs)
            {
                string buffId = buff.Key;
                float buffValue = buff.Value;
                switch (buffId)
                {
                    case "cannibalism":
                        _factory.AddPanelToTooltip()
                            .SetIcon("trait_canibalizm")
                            .LocalizeName("tooltip.TriggersCannibalizm")
                            .SetNameColor(Colors.Yellow);
                        break;
                    case "intoxication":
                        _factory.AddPanelToTooltip()
                            .SetIcon("statuseffect_alcoholAddiction_chance")
                            .LocalizeName("tooltip.Intoxication")
                            .SetValue(FormatHelper.ToInt(buffValue, false) + " " + FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.turns")))
                            .SetTextColor(Colors.LightRed);
                        break;
                }
            }
        }

        /// <summary>
        /// Vest rows: slot capacity compared with the equipped vest, resistances, reload modifier,
        /// then the additional block.
        /// </summary>
        private void InitVest(VestRecord item, VestRecord equipedItem = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_inventory_size")
                .LocalizeName("tooltip.VestSize")
                .SetValue(item.SlotCapacity.ToString())
                .If(equipedItem != null, p =>
                {
                    p.SetComparsionValue(equipedItem.SlotCapacity.ToString())
                        .Compare(item.SlotCapacity, equipedItem.SlotCapacity);
                });

            InitResistProperties(item.ResistSheet, equipedItem?.ResistSheet);

            // An equipped vest of 0 modifier still counts as present for the comparison; the row
            // itself is skipped when this vest's modifier is 0.
            AddReloadDurationProperty(item.ReloadTurnMod, equipedItem != null,
                equipedItem == null ? 0 : equipedItem.ReloadTurnMod);

            _tooltip.ShowAdditionalBlock();
        }
        
        /// <summary>
        /// Secondary vest view: a fixed class label and the tech level; the item argument is not
        /// read.
        /// </summary>
        private void InitVestAdditional(VestRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName("tooltip.Vest");
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        /// <summary>
        /// Three-way comparison: values within Mathf.Epsilon count as equal, otherwise Higher when
        /// val1 is larger.
        /// </summary>
        private TooltipProperty.ComprasionType Compare(float val1, float val2)
        {
            if (Math.Abs(val1 - val2) < Mathf.Epsilon)
                return TooltipProperty.ComprasionType.None;
            if (val1 > val2)
                return TooltipProperty.ComprasionType.Higher;
            
            return TooltipProperty.ComprasionType.Lower;
        }

        /// <summary>
        /// Backpack rows: inventory size compared by area, weight multiplier, reload modifier,
        /// servo arm, then the additional block.
        /// </summary>
        private void InitBackpack(BackpackRecord item, BackpackRecord equipedItem = null)
        {
            TooltipProperty.ComprasionType comparisonType = TooltipProperty.ComprasionType.None;
            if (equipedItem != null)
            {
                int itemBackpackHeight = ItemInteractionSystem.GetBackpackHeight(item, _difficulty);
                int eqBackpackHeight = ItemInteractionSystem.GetBackpackHeight(equipedItem, _difficulty);

                // Size is compared by area, width times difficulty-dependent height: 4x5 = 20
                // against 5x3 = 15 gives Higher, while 4x5 against 5x4 counts as equal.
                int itemSpace = item.Width * itemBackpackHeight;
                int eqSpace = equipedItem.Width * eqBackpackHeight;

                if (itemSpace > eqSpace)
                {
                    comparisonType = TooltipProperty.ComprasionType.Higher;
                }
                else if (itemSpace < eqSpace)
                {
                    comparisonType = TooltipProperty.ComprasionType.Lower;
                }
            }
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_inventory_size")
                .LocalizeName("tooltip.InventorySize")
                .SetValue($"{item.Width}x{ItemInteractionSystem.GetBackpackHeight(item, _difficulty)}")
                .If(equipedItem != null, p =>
                {
                    p.SetComparsionValue($"{equipedItem.Width}x{ItemInteractionSystem.GetBackpackHeight(equipedItem, _difficulty)}")
                        .Compare(comparisonType);
                });

            // The weight multiplier row appears only when it differs from 1; above 1 the row turns
            // red, and the comparison puts the equipped value first.
            if (Math.Abs(item.BackpackWeightMult - 1f) > Mathf.Epsilon)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_weight_mod")
                    .LocalizeName("tooltip.BackpackWeightMult")
                    .SetValue(FormatHelper.To100Percent(item.BackpackWeightMult - 1f, true))
                    .If(item.BackpackWeightMult > 1f, (p) =>
                    {
                        p.SetValueColor(Colors.LightRed)
                            .SetNameColor(Colors.LightRed)
                            .SetIcon("common_weight_mod_red");
                    })
                    .If(equipedItem != null, p =>
                    {
                        p.SetComparsionValue(FormatHelper.To100Percent(equipedItem.BackpackWeightMult - 1f, false))
                            .Compare(equipedItem.BackpackWeightMult - 1f, item.BackpackWeightMult - 1f);
                    });
            }

            // Reload modifier, compared with the equipped backpack's when there is one.
            AddReloadDurationProperty(item.ReloadTurnMod, equipedItem != null,
                equipedItem == null ? 0 : equipedItem.ReloadTurnMod);
            
            // When both backpacks add a servo arm the row also gets the comparison icon.
            if (item.AddServoArm)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_hand_yellow")
                    .LocalizeName("tooltip.AddServoArm")
                    .SetNameColor(Colors.Yellow)
                    .If(equipedItem != null && equipedItem.AddServoArm,
                        p => { p.DrawCompareIcon("common_hand_yellow"); });
            }
            else if (equipedItem != null && equipedItem.AddServoArm)
            {
                // Only the equipped backpack has a servo arm: a row with just the comparison icon
                // marks what would be lost.
                _factory.AddPanelToTooltip()
                    .DrawCompareIcon("common_hand_yellow");
            }
            
            _tooltip.ShowAdditionalBlock();
        }
        
        private void InitBackpackAdditional(BackpackRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName("tooltip.Backpack");
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        /// <summary>
        /// Armor, helmet, leggings and boots share this shape: a resistance summary and per-type
        /// block compared with the equipped piece's sheet, then the additional block.
        /// </summary>
        private void InitArmor(ArmorRecord item, ArmorRecord equipedItem = null)
        {
            InitResistProperties(item.ResistSheet, equipedItem?.ResistSheet);
            _tooltip.ShowAdditionalBlock();
        }
        
        /// <summary>
        /// The armor, helmet, leggings and boots secondary views all show class, subclass and tech
        /// level from the record; the item argument is not read.
        /// </summary>
        private void InitArmorAdditional(ArmorRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName($"armor.class.{record.ArmorClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_subclass")
                .LocalizeName($"armor.subclass.{record.ArmorSubClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        private void InitHelmet(HelmetRecord item, HelmetRecord equipedItem = null)
        {
            InitResistProperties(item.ResistSheet, equipedItem?.ResistSheet);
            _tooltip.ShowAdditionalBlock();
        }
        
        private void InitHelmetAdditional(HelmetRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName($"armor.class.{record.ArmorClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_subclass")
                .LocalizeName($"armor.subclass.{record.ArmorSubClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        private void InitLeggings(LeggingsRecord item, LeggingsRecord equipedItem = null)
        {
            InitResistProperties(item.ResistSheet, equipedItem?.ResistSheet);
            _tooltip.ShowAdditionalBlock();
        }
        
        private void InitLeggingsAdditional(LeggingsRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName($"armor.class.{record.ArmorClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_subclass")
                .LocalizeName($"armor.subclass.{record.ArmorSubClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        /// <summary>
        /// Condition row. Unbreakable records get no row at all.
        /// </summary>
        private void InitBreakable(BreakableItemRecord record, BreakableItemComponent breakable = null, BreakableItemComponent breakableEquiped = null)
        {
            if (record.Unbreakable)
            {
                return;
            }

            // Without a component, as in record-only tooltips, durability shows as full:
            // MaxDurability over MaxDurability.
            if (breakable == null)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_condition")
                    .LocalizeName("tooltip.Condition")
                    .SetValue($"{record.MaxDurability}{FormatHelper.WrapInColor($"/{record.MaxDurability}", Colors.DarkYellow)}" );
            }
            else
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_condition")
                    .LocalizeName("tooltip.Condition")
                    .SetValue($"{breakable.Durability}{FormatHelper.WrapInColor($"/{breakable.MaxDurabilityWithPenalty}", Colors.DarkYellow)}" )
                    .If(breakableEquiped != null && !breakableEquiped.Unbreakable, p =>
                       {
                           p.SetValue($"{breakable.Durability}{FormatHelper.WrapInColor($"/{breakable.MaxDurabilityWithPenalty}", Colors.AltGreen)}")
                               .SetComparsionValue($"{breakableEquiped.Durability}{FormatHelper.WrapInColor($"/{breakableEquiped.MaxDurabilityWithPenalty}", Colors.DarkYellow)}")
                               .Compare(breakable.Durability, breakableEquiped.Durability);
                       });
            }
        }
        
        /// <summary>
        /// Lists the localized names of the repair materials, comma-joined; a null or empty list
        /// adds nothing.
        /// </summary>
        private void InitBreakableMats(BreakableItemRecord record)
        {
            if (record != null && record.RepairItemIds != null && record.RepairItemIds.Count > 0)
            {
                var names = record.RepairItemIds.Select(r => Localization.Get($"item.{r}.name"));
                _factory.AddPanelToTooltip()
                    .SetIcon("common_materials")
                    .SetMultilineName(string.Join(", ", names))
                    .SetNameColor(Colors.AltGreen);
            }
        }
        
        private void InitBoots(BootsRecord record, BootsRecord equipedItem = null)
        {
            InitResistProperties(record.ResistSheet, equipedItem?.ResistSheet);
            _tooltip.ShowAdditionalBlock();
        }
        
        private void InitBootsAdditional(BootsRecord record, BasePickupItem item = null)
        {
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_class")
                .LocalizeName($"armor.class.{record.ArmorClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_item_subclass")
                .LocalizeName($"armor.subclass.{record.ArmorSubClass}");
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_techlevel")
                .LocalizeName("tooltip.TechLevel")
                .SetValue(record.TechLevel);
        }

        /// <summary>
        /// Experience item rows: the amount over the perk count, then the perks it may feed, either
        /// a single all-perks row or their names comma-joined.
        /// </summary>
        private void InitExpGainer(ExpGainerRecord record, Mercenary mercenary)
        {
            string expPerk = FormatHelper.WrapInColor($"{record.ExpAmount}", Colors.White);
            string expMax = FormatHelper.WrapInColor($"/{record.ExpPerkCount}", Colors.DarkYellow);
            _factory.AddPanelToTooltip()
                .SetIcon("common_gain_exp")
                .LocalizeName("tooltip.GainExpToPerks")
                .SetValue(expPerk + expMax);

            // An all entry makes every other id irrelevant and ends the method.
            if (record.AllowedPerkIds.Contains("all"))
            {
                _factory.AddPanelToTooltip()
                    .LocalizeName("ui.label.all_perk_types")
                    .SetNameColor(Colors.AltGreen);
                return;
            }

            string perks = string.Empty;
            foreach (string perkId in record.AllowedPerkIds)
            {
                var val = Localization.Get($"perk.{perkId}.name");
                // Perks the mercenary already has are highlighted in white.
                if (mercenary != null && PerkSystem.ContainsPerk(mercenary, perkId))
                {
                    val = FormatHelper.WrapInColor(val, Colors.White);
                }

                if (string.IsNullOrEmpty(perks))
                {
                    perks = val;
                }
                else
                {
                    perks += $", {val}";
                }
            }

            _factory.AddPanelToTooltip()
                .SetMultilineName(perks)
                .SetNameColor(Colors.AltGreen);
        }

        /// <summary>
        /// With a player and an objective of the current raid, only the mission objective row is
        /// shown; record-only tooltips pass no player and go straight to the subtype.
        /// </summary>
        private void InitTrash(TrashRecord record, Player player)
        {
            if (player != null && MissionSystem.IsQuestItem(_raidMetadata, record.Id))
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_mission_objective")
                    .LocalizeName("tooltip.MissionObjective")
                    .SetNameColor(Colors.AltGreen);

                return;
            }
            
            // Only the four listed subtypes add a row; any other subtype adds nothing.
            switch (record.SubType)
            {
                case TrashSubtype.Container:
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_container")
                        .LocalizeName("tooltip.Container")
                        .SetNameColor(Colors.AltGreen);
                    break;
                
                case TrashSubtype.Resource:
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_craft_resource")
                        .LocalizeName("tooltip.CraftResource")
                        .SetNameColor(Colors.AltGreen);
                    break;
                
                case TrashSubtype.BartherResource:
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_barther_resource")
                        .LocalizeName("tooltip.BartherResource")
                        .SetNameColor(Colors.AltGreen);
                    break;
                
                case TrashSubtype.QuestItem:
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_mission_objective")
                        .LocalizeName("tooltip.MissionObjective")
                        .SetNameColor(Colors.AltGreen);
                    break;
                
                default: return;
            }
        }

        /// <summary>
        /// Datadisk rows. Without a component the unlock target is unknown, so only the generic
        /// rows for the unlock kind are shown. With one, the concrete target and its details are
        /// listed, with a red already-unlocked row replacing the unlock header when it applies.
        /// </summary>
        private void InitDatadisk(DatadiskRecord record, DatadiskComponent datadiskComponent)
        {
            if (datadiskComponent == null)
            {
                switch (record.UnlockType)
                {
                    case DatadiskUnlockType.Mercenary:
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksMerc");
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_plus")
                            .LocalizeName("tooltip.DatadiskPlusRndMerc")
                            .SetNameColor(Colors.White);
                        break;
                    case DatadiskUnlockType.MercenaryClass:
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksMercClass");
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_plus")
                            .LocalizeName("tooltip.DatadiskPlusRndClass")
                            .SetNameColor(Colors.White);
                        break;
                    case DatadiskUnlockType.ProductionItem:
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksItem");
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_plus")
                            .LocalizeName("tooltip.DatadiskPlusRndItem")
                            .SetNameColor(Colors.White);
                        break;
                }
                return;
            }
            
            // Ownership is checked against the mercenaries and cargo; when true the usual unlocks
            // header is left out below.
            bool alreadyUnlocked = ItemInteractionSystem.IsAlreadyUnlockedDatadisk(record, datadiskComponent, _mercenaries, _magnumCargo);
            if (alreadyUnlocked)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_datadisk_red")
                    .LocalizeName("tooltip.AlreadyUnlockedDatadisk")
                    .SetNameColor(Colors.LightRed);
            }

            switch (record.UnlockType)
            {
                case DatadiskUnlockType.Mercenary:
                    if (!alreadyUnlocked)
                    {
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksMerc");
                    }
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_plus")
                        .LocalizeName($"spec.{datadiskComponent.UnlockId}.name")
                        .SetNameColor(Colors.White);
                    // A mercenary unlock also names the profile's talent perk.
                    MercenaryProfileRecord mercRecord = Data.MercenaryProfiles.GetRecord(datadiskComponent.UnlockId);
                    _factory.AddPanelToTooltip()
                        .LocalizeName($"perk.{mercRecord.TalentPerkId}.name")
                        .SetNameColor(Colors.AltGreen);
                    break;
                case DatadiskUnlockType.MercenaryClass:
                    if (!alreadyUnlocked)
                    {
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksMercClass");
                    }
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_plus")
                        .LocalizeName($"class.{datadiskComponent.UnlockId}.name")
                        .SetNameColor(Colors.White);
                    var classRecord = Data.MercenaryClasses.GetRecord(datadiskComponent.UnlockId);
                    // Class perks are listed one per line, with grade markers removed from each
                    // perk id before lookup.
                    var classPerks = classRecord.PerkIds.Select(p => Localization.Get($"perk.{FormatHelper.ClearPerkGrades(p)}.name"));
                    _factory.AddPanelToTooltip()
                        .SetMultilineName(string.Join(Environment.NewLine, classPerks))
                        .SetNameColor(Colors.AltGreen);
                    break;
                case DatadiskUnlockType.ProductionItem:
                    if (!alreadyUnlocked)
                    {
                        _factory.AddPanelToTooltip()
                            .SetIcon("common_datadisk")
                            .LocalizeName("tooltip.DatadiskUnlocksItem");
                    }
                    // The unlocked item's short description is prepared first; the name row
                    // follows, then one details row.
                    string itemShortDesc = FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{datadiskComponent.UnlockId}.shortdesc"));
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_plus")
                        .LocalizeName($"item.{datadiskComponent.UnlockId}.name")
                        .SetNameColor(Colors.White);

                    // This row is added before the lookup, so a target that is not a composite
                    // record still leaves an empty AltGreen row.
                    TooltipProperty propertyValue = _factory.AddPanelToTooltip();

                    CompositeItemRecord itemRecord = Data.Items.GetRecord(datadiskComponent.UnlockId) as CompositeItemRecord;
                    if (itemRecord != null)
                    {
                        WeaponRecord weapon = itemRecord.GetRecord<WeaponRecord>();
                        HelmetRecord helmet = itemRecord.GetRecord<HelmetRecord>();
                        ArmorRecord armor = itemRecord.GetRecord<ArmorRecord>();
                        LeggingsRecord leggings = itemRecord.GetRecord<LeggingsRecord>();
                        BootsRecord boots = itemRecord.GetRecord<BootsRecord>();

                        // Weapons add the default grenade or default ammo name below the
                        // description; melee and other ammo-free weapons show the description
                        // alone.
                        if (weapon != null)
                        {
                            if (weapon.WeaponClass == WeaponClass.GrenadeLauncher)
                            {
                                string grenadeName = FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{weapon.DefaultGrenadeId}.name"));
                                propertyValue.SetMultilineName(string.Join(Environment.NewLine, itemShortDesc, grenadeName));
                            }
                            else if (!string.IsNullOrEmpty(weapon.RequiredAmmo))
                            {
                                string ammoName = FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{weapon.DefaultAmmoId}.name"));
                                propertyValue.SetMultilineName(string.Join(Environment.NewLine, itemShortDesc, ammoName));
                            }
                            else
                            {
                                propertyValue.SetMultilineName(itemShortDesc);
                            }
                        }
                        else if (helmet != null  || armor != null  || leggings != null  || boots != null)
                        {
                            // An armor piece that belongs to an armor set lists the short
                            // descriptions of every piece of the first matching set; otherwise
                            // just its own description.
                            bool isSymbiote = false;
                            foreach (ArmorSetRecord set in Data.ArmorSets.Records)
                            {
                                if (set.Items.Contains(datadiskComponent.UnlockId))
                                {
                                    isSymbiote = true;
                                    var items = set.Items.Select(p => FormatHelper.FirstLetterToUpperCase(Localization.Get($"item.{p}.shortdesc")));
                                    propertyValue.SetMultilineName(string.Join(Environment.NewLine, items));
                                    break;
                                }
                            }
                            
                            if (!isSymbiote)
                            {
                                propertyValue.SetMultilineName(itemShortDesc);
                            }
                        }
                        else
                        {
                            propertyValue.SetMultilineName(itemShortDesc);
                        }
                    }
                    
                    propertyValue.SetTextColor(Colors.AltGreen);
                    break;
            }
        }

        /// <summary>
        /// Skull rows: pact state, pact benefits and penalties texts from the perk named by PerkId,
        /// the Qmorphos level change and the restoration cooldown.
        /// </summary>
        private void InitSkull(SkullRecord record, Mercenary mercenary)
        {
            // A mercenary who already has an ultimate gets a red already-unlocked row instead of
            // the pact row.
            if (mercenary != null && mercenary.CreatureData.HasUltimate)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_pact_disabled")
                    .LocalizeName("tooltip.AlreadyUnlockedUltimate")
                    .SetNameColor(Colors.LightRed);
            }
            else
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_pact")
                    .LocalizeName("tooltip.UnbreakablePact");
            }

            _factory.AddPanelToTooltip()
                .SetIcon("common_pact_gift")
                .LocalizeName("tooltip.PactBenefits");
            
            string buffs = FormatHelper.GetUltimateBuffsText(Localization.Get($"perk.{record.PerkId}.buffs"), Data.Perks.GetRecord(record.PerkId), false);
            _factory.AddPanelToTooltip()
                .SetIcon("common_plus")
                .SetMultilineName(buffs)
                .SetNameColor(Colors.AltGreen);
            
            _factory.AddPanelToTooltip()
                .SetIcon("common_pact_curse")
                .LocalizeName("tooltip.PactPenalties")
                .SetNameColor(Colors.LightRed);
            string debuffs = FormatHelper.GetUltimateDebuffsText(Localization.Get($"perk.{record.PerkId}.debuffs"), Data.Perks.GetRecord(record.PerkId));
            _factory.AddPanelToTooltip()
                .SetIcon("common_minus")
                .SetMultilineName(debuffs)
                .SetNameColor(Colors.Red);

            // Level bonus and cooldown come from the perk's IQuasiLevel and ICooldown parameters.
            PerkRecord perk = Data.Perks.GetRecord(record.PerkId);
            int levelBonus = perk.Get("IQuasiLevel").IntVal;
            int cooldown = perk.Get("ICooldown").IntVal;

            if (mercenary != null)
            {
                // Both are scaled by the mercenary's multipliers and rounded; a cooldown of 10
                // with a multiplier of 0.8 shows 8.
                cooldown = Mathf.RoundToInt(cooldown * mercenary.CreatureData.GetQmorphCooldownMult());
                levelBonus = Mathf.RoundToInt(levelBonus * mercenary.CreatureData.GetQmorphLevelPenaltyMult());
            }

            // A positive level bonus is shown in red, a zero bonus shows no row.
            AddQmorphProperty(levelBonus);
            _factory.AddPanelToTooltip()
                .SetIcon("common_time")
                .LocalizeName("tooltip.Restoration")
                .SetValue($"{cooldown} {Localization.Get("ui.label.turns")}");
        }

        /// <summary>
        /// One row per recognized use effect; the checks are independent, so a device with several
        /// effects gets several rows.
        /// </summary>
        private void InitDevices(DeviceRecord record, Mercenary mercenary)
        {
            if (record.UseEffect.ContainsKey("BreakPact"))
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_qmorphos")
                    .SetMultilineName(Localization.Get("tooltip.RemovesUltimate"));
            }

            if (record.UseEffect.ContainsKey("RevealMap"))
            {
                _factory.AddPanelToTooltip()
                    .Initialize(ItemPropertyType.ExploreLevel, string.Empty);
            }
            
            if (record.UseEffect.ContainsKey("DestroyJammer"))
            {
                _factory.AddPanelToTooltip()
                    .Initialize(ItemPropertyType.DestroyJammers, string.Empty);
            }
            
            if (record.UseEffect.ContainsKey("RevealQuasiCreatures"))
            {
                _factory.AddPanelToTooltip()
                    .Initialize(ItemPropertyType.SpotQuasimorphs, string.Empty);
            }
        }

        /// <summary>
        /// Repair kit row. Without a max capacity the value is just the restore text; with one it
        /// is the restore text, a slash, and the max text with its label in DarkYellow.
        /// </summary>
        private void InitRepair(RepairRecord record)
        {
            string restore = FormatHelper.AddPlusPrefix(record.RestoreAmount);
            string max = FormatHelper.WrapInColor($"{FormatHelper.AddPlusPrefix(record.MaxCapacity)} {Localization.Get("ui.label.max")}", Colors.DarkYellow);
            string value = record.MaxCapacity == 0  
                ? restore
                : restore + "/" + max;

            // A special repair rule picks its own label key tooltip.Repairs_{rule} and yellow
            // styling.
            if (record.RepairSpecialRule != RepairSpecialRule.None)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("trait_repairs_all")
                    .LocalizeName($"tooltip.Repairs_{record.RepairSpecialRule}")
                    .SetNameColor(Colors.Yellow)
                    .SetValue(value)
                    .SetValueColor(Colors.Yellow);
            }
            else
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_condition")
                    .LocalizeName("tooltip.Repairs")
                    .SetValue(value);
            }
        }

        /// <summary>
        /// Grenade rows: explosion stats, throw range and timer. Throwable weapons show no
        /// explosion radius.
        /// </summary>
        private void InitGrenade(GrenadeRecord record, Mercenary mercenary)
        {
            ExplosionRecord explosionRec = Data.Explosions.GetRecord(record.Explosion);
            InitExplosion(explosionRec, mercenary, record.ItemClass != ItemClass.ThrowableWeapon);
            _factory.AddPanelToTooltip()
                .SetIcon("common_distance")
                .LocalizeName("tooltip.ThrowRange")
                .SetValue($"{record.Range}");
            
            // The timer shows one turn more than TurnsToExplode: a value of 2 shows 3 turns; 0
            // shows no timer row.
            if (record.TurnsToExplode > 0)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_time_round")
                    .LocalizeName("tooltip.Timer")
                    .SetValue($"{record.TurnsToExplode + 1} {Localization.Get("ui.label.turns")}");
            }
        }

        /// <summary>
        /// Rows depend on the device class; classes not listed add nothing.
        /// </summary>
        private void InitPlaceable(PlaceableDeviceRecord record, Mercenary mercenary)
        {
            switch (record.ItemClass)
            {
                case (ItemClass.Mine):
                    ExplosionRecord explosionRec = Data.Explosions.GetRecord(record.Explosion);
                    InitExplosion(explosionRec, mercenary, true);
                    // Mines show activation as TurnsToActivation plus one turn, the same offset as
                    // the grenade timer.
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_time_round")
                        .LocalizeName("tooltip.TurnsToActivate")
                        .SetValue($"{record.TurnsToActivation + 1} {Localization.Get("ui.label.turns")}");
                break;
                case (ItemClass.ScienceBarter):
                    // Only the Human and Cyborg targets add a revive row; other target ids add
                    // none.
                    switch (record.TargetObjectId)
                    {
                        case "Human":
                            _factory.AddPanelToTooltip()
                                .Initialize(ItemPropertyType.ReviveHumans, string.Empty);
                            break;
                        case "Cyborg":
                            _factory.AddPanelToTooltip()
                                .Initialize(ItemPropertyType.ReviveCyborgs, string.Empty);
                            break;
                    }
                    break;
                case (ItemClass.QuestItem):
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_mission_objective")
                        .LocalizeName("tooltip.MissionObjective")
                        .SetNameColor(Colors.AltGreen);
                    break;
                case (ItemClass.Turret):
                case (ItemClass.Cyborg):
                case (ItemClass.QuasiOrgan):
                    // Turrets, cyborgs and quasi organs show the stats of the creature they place.
                    InitAlly(record, mercenary);
                    break;
            }
        }

        /// <summary>
        /// Explosion rows: damage when positive, radius when asked for, then fire, throwback and
        /// stun rows when their flags are set.
        /// </summary>
        private void InitExplosion(ExplosionRecord explosionRecord, Mercenary mercenary, bool showRadius)
        {
            ExplosionEntity.ExplosionParameters explosionParams = explosionRecord.Parameters;
            int damage = explosionParams.Damage;
            if (damage > 0)
            {
                // Damage is scaled by the mercenary's grenade multiplier and rounded: 40 with 1.25
                // shows 50.
                float dmgMult = mercenary == null
                    ? 1f
                    : mercenary.CreatureData.GrenadeDamageMult;
                _factory.AddPanelToTooltip()
                    .SetIcon($"damage_{explosionParams.DamageType}")
                    .LocalizeName($"ui.damage.{explosionParams.DamageType}")
                    .SetValue(Mathf.RoundToInt(damage * dmgMult).ToString());
            }
            if (showRadius)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_radius")
                    .LocalizeName("tooltip.ExploisionRadius")
                    .SetValue(explosionParams.Radius.ToString());
            }
            // Fire needs both the propagate flag and a positive chance.
            if (explosionParams.PropagateFire && explosionParams.PropagateFireChance > 0f)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_fire")
                    .LocalizeName("tooltip.BurnChance")
                    .SetValue(FormatHelper.To100Percent(explosionParams.PropagateFireChance, false));
            }
            if (explosionParams.Throwback)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_throwback")
                    .LocalizeName("tooltip.ThrowbackChance")
                    .SetValue(FormatHelper.To100Percent(explosionParams.ThrowbackChance, false));
            }
            // Stun adds two rows, the chance and the duration in action points.
            if (explosionParams.Stun)
            {
                _factory.AddPanelToTooltip()
                    .SetIcon("common_stun")
                    .LocalizeName("tooltip.StunChance")
                    .SetValue(FormatHelper.To100Percent(explosionParams.StunChance, false));
                    
                _factory.AddPanelToTooltip()
                    .SetIcon("common_stun")
                    .LocalizeName("tooltip.StunDuration")
                    .SetValue($"{explosionParams.StunDuration} {Localization.Get("ui.label.actionpoints_short")}");
            }
        }

        /// <summary>
        /// Resistance summary row plus a per-type block. With an equipped sheet the row is always
        /// shown and compared; without one a total of 0 hides the row and the block.
        /// </summary>
        private void InitResistProperties(List<DmgResist> resists, List<DmgResist> equipedResists = null)
        {
            // Totals are rounded sums of resistPercent over the whole sheet.
            int summarizeResist = Mathf.RoundToInt(resists.Sum(r => r.resistPercent));

            if (equipedResists != null)
            {
                int eqSummarizeResist = Mathf.RoundToInt(equipedResists.Sum(r => r.resistPercent));
                _factory.AddPanelToTooltip()
                    .SetIcon("common_shield")
                    .LocalizeName("tooltip.Resistances")
                    .SetValue(summarizeResist.ToString())
                    .SetComparsionValue(eqSummarizeResist.ToString())
                    .Compare(summarizeResist, eqSummarizeResist);
            }
            else
            {
                if (summarizeResist == 0)
                {
                    return;
                }

                _factory.AddPanelToTooltip()
                    .SetIcon("common_shield")
                    .LocalizeName("tooltip.Resistances")
                    .SetValue(summarizeResist.ToString());
            }

            // The per-type block lists this item's entries, each given the equipped sheet for
            // comparison.
            _factory.BeginResistsBlock();
            foreach (DmgResist resist in resists)
            {
                _factory.AddResist(resist.damage, resists, null, equipedResists);
            }

            _factory.EndResistsBlock();
        }

        /// <summary>
        /// Per-type block of wound heal chances for each damage type with exactly one resist type;
        /// types missing from the dictionary show 0.
        /// </summary>
        private void InitHealWoundChancesProperty(Dictionary<string, float> healWoundChances, bool calcResolutionChance, CreatureData creatureData = null)
        {
            _factory.BeginResistsBlock();
            foreach (var record in Data.DamageTypes.Records)
            {
                if (record.ResistTypes.Count == 1)
                {
                    if (healWoundChances.TryGetValue(record.ResistTypes[0], out float value))
                    {
                        if (calcResolutionChance)
                        {
                            // With calcResolutionChance the raw value becomes a resolution chance
                            // through WoundSystem, using the creature's effects when given.
                            value = WoundSystem.GetResolutionChance(record.ResistTypes[0], value,
                                creatureData != null ? creatureData.EffectsController : null);
                        }

                        // Values are scaled by 100 for the block, so 0.3 is shown as 30.
                        _factory.AddResist(record.ResistTypes[0], 100 * value);
                    }
                    else
                    {
                        _factory.AddResist(record.ResistTypes[0], 0f);
                    }
                }
            }

            _factory.EndResistsBlock();
        }

        /// <summary>
        /// Status effect rows: negative progression values first as buffs, then the rest as debuffs
        /// in red, then the chance rows.
        /// </summary>
        private void InitStatusEffectsProperties(Dictionary<string, float> effectChance, Dictionary<string, int> effectProgression, CreatureData creatureData = null)
        {
            foreach (var pair in effectProgression)
            {
                if (pair.Value < 0)
                {
                    // Progression values are divided by 100 before formatting, so -25 is passed as
                    // -0.25.
                    _factory.AddPanelToTooltip()
                        .SetIcon($"statuseffect_{pair.Key}_buff")
                        .LocalizeName($"tooltip.statuseffect_{pair.Key}")
                        .SetValue(FormatHelper.To100Percent(pair.Value / 100f, false));
                }
            }
            
            foreach (var pair in effectProgression)
            {
                // Zero counts as a debuff here and is shown in red.
                if (pair.Value >= 0)
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon($"statuseffect_{pair.Key}_debuff")
                        .LocalizeName($"tooltip.statuseffect_{pair.Key}")
                        .SetValue(FormatHelper.To100Percent(pair.Value / 100f, false))
                        .SetTextColor(Colors.LightRed);
                }
            }
            
            foreach (var pair in effectChance)
            {
                float value = pair.Value;
                float adjustedValue = value;
                // With a creature, addiction effects first gain the creature's addiction bonus,
                // then every chance is adjusted by StatusEffectsSystem for the creature's effects.
                if (creatureData != null)
                {
                    if (pair.Key.EndsWith("Addiction"))
                    {
                        value += creatureData.GetAddictionChanceBonus();
                    }
                    
                    adjustedValue = StatusEffectsSystem.GetAdjustedChance(creatureData.EffectsController, pair.Key, value);
                }
                var valueFormatted = FormatHelper.To100Percent(adjustedValue, false);

                // An exact chance of 1 means a certain effect: a green row, unless the same effect
                // already appeared as a progression row.
                if (adjustedValue == 1f)
                {
                    if (!effectProgression.ContainsKey(pair.Key))
                    {
                        _factory.AddPanelToTooltip()
                            .SetIcon($"statuseffect_{pair.Key}_buff")
                            .LocalizeName($"tooltip.statuseffect_{pair.Key}")
                            .SetTextColor(Colors.Green);
                    }
                }
                else
                {
                    // Any other chance, 0 included, is shown as a red percentage row.
                    _factory.AddPanelToTooltip()
                        .SetIcon($"statuseffect_{pair.Key}_chance")
                        .LocalizeName($"tooltip.statuseffect_{pair.Key}_chance")
                        .SetValue(valueFormatted)
                        .SetTextColor(Colors.LightRed);
                }
            }
        }
        
        /// <summary>
        /// Health row; 0 adds nothing. A per-turn suffix selects the regen icon and label, and
        /// negative values get red icons and text.
        /// </summary>
        private void AddHealthProperty(int val, bool addTurnsPostfix, Player player = null)
        {
            if (val == 0) return;
            bool negative = val < 0;
            Color color = negative
                ? Colors.Red
                : Colors.DarkYellow;
            string icon = addTurnsPostfix
                ? "common_health_regen"
                : "common_health";
            
            // With a player, a consume-regen wound effect blocks positive healing and a single
            // explanatory row is shown instead; otherwise the amount goes through the player's
            // HealVal before display.
            if (player != null)
            {
                if (player.CreatureData.EffectsController.HasAnyEffect<WoundEffectConsumeRegen>() && val > 0)
                {
                    _factory.AddPanelToTooltip()
                        .SetIcon("common_health_regen")
                        .LocalizeName("ui.label.no_consume_regen");
                    return;
                }
                
                string health = FormatHelper.AddPlusPrefix(player.CreatureData.Health.HealVal(val));
                _factory.AddPanelToTooltip()
                    .SetIcon(val < 0 ? icon + "_red" : icon)
                    .LocalizeName(addTurnsPostfix ? "tooltip.Regenerate" : "tooltip.Health")
                    .SetValue(addTurnsPostfix ? FormatHelper.AddTurnsPostfix(health, color) : health)
                    .If((val < 0), p => { p.SetTextColor(Colors.LightRed); });
            }
            else
            {
                string health = FormatHelper.AddPlusPrefix(val);
                _factory.AddPanelToTooltip()
                    .SetIcon(val < 0 ? icon + "_red" : icon)
                    .LocalizeName(addTurnsPostfix ? "tooltip.Regenerate" : "tooltip.Health")
                    .SetValue(addTurnsPostfix ? FormatHelper.AddTurnsPostfix(health, color) : health)
                    .If((val < 0), p => { p.SetTextColor(Colors.LightRed); });
            }
        }
        
        /// <summary>
        /// Pain row; 0 adds nothing, and positive pain is the bad case, so it gets the red icon and
        /// text.
        /// </summary>
        private void AddPainProperty(int val, bool addTurnsPostfix)
        {
            if (val == 0) return;
            string pain = FormatHelper.AddPlusPrefix(val);
            _factory.AddPanelToTooltip()
                .SetIcon(val > 0 ? "common_pain_red" : "common_pain")
                .LocalizeName("tooltip.Pain")
                .SetValue(addTurnsPostfix ? FormatHelper.AddTurnsPostfix(pain, Colors.DarkYellow) : pain)
                .If((val > 0), p => { p.SetTextColor(Colors.LightRed); });
        }
        
        /// <summary>
        /// Qmorphos row; 0 adds nothing, and positive values are red.
        /// </summary>
        private void AddQmorphProperty(int val)
        {
            if (val == 0) return;
            _factory.AddPanelToTooltip()
                .SetIcon(val > 0 ? "common_qmorphos_red" : "common_qmorphos")
                .LocalizeName("tooltip.Qmorphos")
                .SetValue(FormatHelper.AddPlusPrefix(val))
                .If((val > 0), p => { p.SetTextColor(Colors.LightRed); });
        }
        
        /// <summary>
        /// Reload modifier row; 0 adds nothing. Positive values lengthen reloading and are styled
        /// red, negative ones green.
        /// </summary>
        private void AddReloadDurationProperty(int val, bool hasEquiped = false, int equipedVal = 0)
        {
            if (val == 0) return;
            bool red = val > 0;

            _factory.AddPanelToTooltip()
                .SetIcon(red ? "common_time_red" : "common_time")
                .LocalizeName("tooltip.ReloadDuration")
                .SetNameColor(red ? Colors.LightRed : Colors.Green)
                .SetValue($"{FormatHelper.AddPlusPrefix(val)} {Localization.Get("ui.label.actionpoints_short")}")
                .If(!hasEquiped, p => { p.SetValueColor(red ? Colors.LightRed : Colors.White); })
                .If(hasEquiped, p =>
                {
                    p.SetComparsionValue(
                            $"{FormatHelper.AddPlusPrefix(equipedVal)} {Localization.Get("ui.label.actionpoints_short")}")
                        .Compare(equipedVal, val);
                });
        }
    }
}
