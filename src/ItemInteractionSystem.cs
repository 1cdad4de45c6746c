/*
 * Static helpers that create, count, move, merge, split, consume, repair, disassemble and unload
 * pickup items across mercenary inventories and ship cargo, and that apply the effects of
 * consumables, devices, placeable objects, datadisks and experience items. Most operations change
 * BasePickupItem.StackCount directly and, when a stack is emptied, detach the item from its
 * Storage. Usable items also keep a usage pool in UsableItemComponent, which is brought back in
 * line (FillAllCapacity, SetCurrentMax, ChangeStacksCapacity, SplitItem) whenever their stack
 * counts change. ConsumeItem is the shared last step for consumables, devices, placed objects and
 * repair items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class ItemInteractionSystem
    {
        /// <summary>
        /// Scratch map from item id to surplus units, used only inside FixStacksCount. That method
        /// clears it at its start and end, so it holds nothing between calls.
        /// </summary>
        private static Dictionary<string, int> _consumablesCache = new Dictionary<string, int>();

        /// <summary>
        /// Returns false without touching anything when either argument is null. Otherwise the
        /// outcome comes entirely from TryPutItem. Note that the arguments are reordered for that
        /// call: hasInventoryPos is passed before sendEvent.
        /// </summary>
        public static bool Move(BasePickupItem item, ItemStorage dest, CellPosition inventoryPos, bool sendEvent,
            bool hasInventoryPos = false)
        {
            if (item == null || dest == null) return false;
            return dest.TryPutItem(item, inventoryPos, hasInventoryPos, sendEvent);
        }

        /// <summary>
        /// Adds up CountItems over the slots and storages of every mercenary that is not in the
        /// Cloning state, plus each ship cargo storage. Items carried by cloning mercenaries are
        /// therefore not counted. Whether a match counts as one unit or one stack is decided by
        /// CountItems.
        /// </summary>
        public static int Count(Mercenaries mercenaries, MagnumCargo magnumCargo, string itemId)
        {
            var result = 0;

            // Local function that captures result, so every container it visits adds straight into
            // the outer total.
            void CalcInventoryCounts(Inventory inventory)
            {
                foreach (var slot in inventory.Slots) result += slot.CountItems(itemId);
                foreach (var storage in inventory.Storages) result += storage.CountItems(itemId);
            }

            foreach (var merc in mercenaries.Values)
                if (merc.State != MercenaryState.Cloning)
                    CalcInventoryCounts(merc.CreatureData.Inventory);
            foreach (var storage in magnumCargo.ShipCargo) result += storage.CountItems(itemId);
            return result;
        }

        /// <summary>
        /// Appends newly created items totalling count units to outputList, without placing them in
        /// any storage. Each non-stackable item uses up one unit, so count 3 gives three items.
        /// Stackable items are split into full stacks plus a final remainder: count 25 with
        /// MaxStack 10 gives stacks of 10, 10 and 5.
        /// </summary>
        public static void CreateItem(List<BasePickupItem> outputList, string itemId, int count)
        {
            // The do-while below always creates at least one item, so zero or negative counts are
            // logged and rejected here.
            if (count <= 0)
            {
                Debug.LogError("Error, try create item " + itemId + " with count = 0");
                return;
            }

            do
            {
                // IsStackable and MaxStack are read from each created instance, so a new item is
                // made on every pass before its size is chosen.
                var i = ItemFactory.Instance.CreateForInventory(itemId);
                outputList.Add(i);
                if (!i.IsStackable)
                {
                    count--;
                    continue;
                }

                // The final partial or exact stack takes the remainder and stops. Usable capacity
                // is filled for every stack in this loop.
                if (count <= i.MaxStack)
                {
                    i.StackCount = (short)count;
                    if (i.IsUsable)
                        i.Comp<UsableItemComponent>().FillAllCapacity(i.StackCount);
                    break;
                }

                // A full stack is emitted and its size taken off the total. Tracing 25 with
                // MaxStack 10: 15 remain after the first pass, 5 after the second, and the branch
                // above then finishes with a stack of 5.
                i.StackCount = i.MaxStack;
                if (i.IsUsable)
                    i.Comp<UsableItemComponent>().FillAllCapacity(i.StackCount);

                count -= i.MaxStack;
            } while (count > 0);
        }

        /// <summary>
        /// Spends one use or one unit of item. For a usable item, Use is called first, and the unit
        /// count only drops when the component reports fewer stacks than the item shows. A
        /// multi-use item therefore loses a unit only once that unit's uses are gone. Items that
        /// are not usable, or have no UsableItemComponent, lose one unit on every call. At zero or
        /// below, the count is clamped to 0 and the item is removed from its storage, if it has
        /// one.
        /// </summary>
        public static void ConsumeItem(BasePickupItem item)
        {
            var usableComponent = item.Comp<UsableItemComponent>();

            if (usableComponent != null && item.IsUsable)
            {
                usableComponent.Use();

                if (usableComponent.GetStackCount() < item.StackCount)
                {
                    // The component's current value is reset with SetCurrentMax when a whole unit
                    // has been used up, before the item's stack count is lowered to match.
                    usableComponent.SetCurrentMax();
                    item.StackCount--;
                }
            }
            else
            {
                item.StackCount--;
            }

            // Clamping keeps StackCount from being left negative on an item that is being removed.
            if (item.StackCount <= 0)
            {
                item.StackCount = 0;
                item.Storage?.Remove(item);
            }
        }

        /// <summary>
        /// Applies MarkForbidEvacuate to every item in every container of inventory, including both
        /// slots and storages through AllContainers.
        /// </summary>
        public static void MarkItemsForbidEvacuate(Inventory inventory)
        {
            foreach (var itemStorage in inventory.AllContainers)
            foreach (var item in itemStorage.Items)
                MarkForbidEvacuate(item);
        }

        /// <summary>
        /// Only datadisk and skull items are affected; other items pass through unchanged. Both
        /// checks run, so an item carrying both records is marked by both components.
        /// </summary>
        public static void MarkForbidEvacuate(BasePickupItem item)
        {
            if (item.Is<DatadiskRecord>()) item.Comp<DatadiskComponent>().ForbidEvacuation();
            if (item.Is<SkullRecord>()) item.Comp<SkullComponent>().ForbidEvacuation();
        }

        /// <summary>
        /// Looks up the disk's UnlockId in the list that matches its UnlockType. Any other
        /// UnlockType leaves result false. UnlockDatadisk checks the same three lists before it
        /// adds an id.
        /// </summary>
        public static bool IsAlreadyUnlockedDatadisk(DatadiskRecord record, DatadiskComponent comp, Mercenaries mercenaries, MagnumCargo magnumCargo)
        {
            var result = false;
            switch (record.UnlockType)
            {
                case DatadiskUnlockType.Mercenary:
                    result = mercenaries.UnlockedMercenaries.IndexOf(comp.UnlockId) != -1;
                    break;
                case DatadiskUnlockType.MercenaryClass:
                    result = mercenaries.UnlockedClasses.IndexOf(comp.UnlockId) != -1;
                    break;
                case DatadiskUnlockType.ProductionItem:
                    result = magnumCargo.UnlockedProductionItems.IndexOf(comp.UnlockId) != -1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Takes up to count units of itemId out of storage and into extracted. Ship cargo is
        /// drained first, then each mercenary's containers in enumeration order; cloning
        /// mercenaries are included here, unlike in Count. Tracing count 7 over stacks of 3 and
        /// then 10: the 3-stack is removed whole, leaving 4. The 10-stack is cut to 6, and a new
        /// 4-unit item is added. If fewer units exist, everything found is extracted.
        /// </summary>
        public static void ExtractItemsForUse(MagnumCargo magnumCargo, Mercenaries mercenaries, string itemId, short count,
            List<BasePickupItem> extracted)
        {
            // Copying cargo into a new list lets cargo and mercenary containers be walked as one
            // sequence, with cargo first, without changing ShipCargo itself.
            var storages = new List<ItemStorage>(magnumCargo.ShipCargo);

            foreach (var merc in mercenaries.Values)
                storages.AddRange(merc.CreatureData.Inventory.AllContainers);

            foreach (var storage in storages)
            {
                // Walking backwards keeps the indices of the items still to be visited valid when
                // storage.Remove shortens Items.
                for (var i = storage.Items.Count - 1; i >= 0; i--)
                {
                    var item = storage.Items[i];
                    if (!item.Id.Equals(itemId)) continue;

                    if (item.StackCount <= count)
                    {
                        count -= item.StackCount;
                        storage.Remove(item);
                        extracted.Add(item);
                    }
                    else
                    {
                        // Split path: the rest stays in place, and a new item of exactly count
                        // units is created. For usable items, SplitItem receives count so the two
                        // usable components can be divided between the old and new stacks.
                        item.StackCount -= count;

                        var newItem = ItemFactory.Instance.CreateForInventory(itemId);
                        newItem.StackCount = count;

                        if (item.IsUsable)
                        {
                            var usable = item.Comp<UsableItemComponent>();
                            var newUsable = newItem.Comp<UsableItemComponent>();
                            usable.SplitItem(newUsable, count);
                        }

                        extracted.Add(newItem);
                        // The split covers the whole remaining request, so no later storage is
                        // visited.
                        return;
                    }

                    // count reaches exactly zero when whole stacks add up to it. Stopping here
                    // leaves later storages untouched.
                    if (count <= 0) return;
                }
            }
        }

        /// <summary>
        /// Destroys up to count units of itemId instead of returning them. The search order is ship
        /// cargo, then mercenary containers, except that any priorityStorages already in that list
        /// are moved to the front. Whole stacks that fit are removed. The stack that finishes the
        /// request is reduced in place, and if it is usable, ChangeStacksCapacity is given the
        /// number of units taken.
        /// </summary>
        public static void RemoveSpecificItem(MagnumCargo magnumCargo, Mercenaries mercenaries, string itemId,
            short count, List<ItemStorage> priorityStorages = null)
        {
            var storages = new List<ItemStorage>(magnumCargo.ShipCargo);

            foreach (var merc in mercenaries.Values)
                storages.AddRange(merc.CreatureData.Inventory.AllContainers);

            if (priorityStorages != null)
                for (var i = priorityStorages.Count - 1; i >= 0; i--)
                {
                    var storage = priorityStorages[i];
                    if (storages.Contains(storage))
                    {
                        storages.Remove(storage);
                        storages.Insert(0, storage);
                    }
                }

            foreach (var storage in storages)
            {
                // Iterates backwards because storage.Remove may shorten Items during the loop.
                for (var i = storage.Items.Count - 1; i >= 0; i--)
                {
                    if (!storage.Items[i].Id.Equals(itemId)) continue;

                    var item = storage.Items[i];
                    if (item.StackCount <= count)
                    {
                        count -= item.StackCount;
                        storage.Remove(item);
                    }
                    else
                    {
                        item.StackCount -= count;
                        if (item.IsUsable)
                        {
                            var usable = item.Comp<UsableItemComponent>();
                            usable.ChangeStacksCapacity(count);
                        }
                        // Zeroing count makes the check below end the method once the partial
                        // stack has covered the request.
                        count = 0;
                    }

                    if (count <= 0) return;
                }
            }
        }

        /// <summary>
        /// Merges a stackable item into each same-id item in storage in turn, stopping once item
        /// has been fully absorbed. Non-stackable items return false at once. The value returned is
        /// the result of the last Merge tried, so an earlier success followed by a refused merge
        /// gives false. emptyAfterMerge is true when item ended up empty and was removed from its
        /// storage.
        /// </summary>
        public static bool TryMergeIntoStorage(ItemStorage storage, BasePickupItem item, SpaceTime spaceTime,
            out bool emptyAfterMerge)
        {
            emptyAfterMerge = false;
            if (!item.IsStackable) return false;

            var result = false;
            foreach (var pickupItem in storage.Items)
                if (pickupItem.Id.Equals(item.Id))
                {
                    result = Merge(spaceTime, item, pickupItem, ref emptyAfterMerge);
                    // An emptied item has already been removed by Merge, so no further targets are
                    // tried.
                    if (emptyAfterMerge) break;
                }

            return result;
        }

        /// <summary>
        /// Uses one unit or use of a consumable on creature and then applies the record's effects.
        /// Pills, food, alcohol and drinks are refused, returning false and consuming nothing,
        /// while the creature has any WoundEffectNoFood effect. Otherwise the item is consumed
        /// first, a player using the item with id quasi_medical_kit_1 fires the conversion trigger,
        /// and then the effects are applied. The record is read from the item after ConsumeItem,
        /// which may already have removed it from its storage.
        /// </summary>
        public static bool ApplyConsumable(BasePickupItem item, Creature creature, QmorphosController qmorphosController)
        {
            var itemClass = item.Record<ConsumableRecord>().ItemClass;
            if ((itemClass == ItemClass.Pills || itemClass == ItemClass.Food || itemClass == ItemClass.Alcohol || itemClass == ItemClass.Drink) && creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectNoFood>()) return false;

            ConsumeItem(item);
            var player = creature as Player;
            if (player != null && item.Id == "quasi_medical_kit_1") player.ActivateConversionTrigger();
            ApplyConsumableProperty(item.Record<ConsumableRecord>(), creature, qmorphosController);
            return true;
        }

        /// <summary>
        /// Applies each part of a ConsumableRecord independently and in a fixed order: rolled
        /// status effects, a chance to heal all wounds, a chance to fixate wounds, pain, qmorphos,
        /// effect progression, health, starvation, max health, the cannibalism trigger, generic
        /// buffs, and finally level-up hooks. Some parts apply only when creature is a Player. For
        /// pain and health, a Duration of 0 means an instant change and a positive Duration means a
        /// timed effect.
        /// </summary>
        private static void ApplyConsumableProperty(ConsumableRecord record, Creature creature, QmorphosController qmorphosController)
        {
            var player = creature as Player;
            // Effects that the creature ignores are skipped first, and the rest are rolled only
            // for players. Ids ending in Addiction also raise the EatingAddictives perk action and
            // add the creature's addiction bonus to the chance: a base of 0.2 plus a bonus of 0.1
            // passes 0.3 to TryApplyStatusEffectOnUse.
            if (record.EffectChance.Count > 0)
                foreach (var kv in record.EffectChance)
                {
                    var effectId = kv.Key;
                    var chance = kv.Value;

                    if(StatusEffectsSystem.ShouldIgnoreStatusEffect(creature.CreatureData, effectId))
                        continue;

                    if(player == null)
                        continue;

                    if (effectId.EndsWith("Addiction"))
                    {
                        player.RaisePerkAction(PerkLevelUpActionType.EatingAddictives);                        
                        chance += creature.CreatureData.GetAddictionChanceBonus();
                    }

                    StatusEffectsSystem.TryApplyStatusEffectOnUse(effectId, chance, player);
                }

            // The roll uses <=, and Unity's float Random.Range can return 1, so a chance of 1
            // always passes. Wounds that are amputations or completely gone are not healed. For a
            // QuasiArtefact, their slots are recorded for full removal below. Every other wound is
            // healed, and the augmentation bonus effects for its slot are reapplied.
            if (record.HealAllWoundsChance > 0 && Random.Range(0f, 1f) <= record.HealAllWoundsChance)
            {
                // Slots and effects are gathered into lists so that removals from
                // EffectsController happen outside the loops that enumerate it.
                var processedSlots = new List<string>();
                var effectsToRemove = new List<BaseEffect>();

                foreach (var effect in creature.CreatureData.EffectsController)
                {
                    var wound = effect as BodyPartWound;
                    if (wound == null) continue;
                    if (wound.IsAmputation || wound.IsCompletelyGone)
                    {
                        if (record.ItemClass == ItemClass.QuasiArtefact) processedSlots.Add(wound.WoundSlotId);
                    }
                    else
                    {
                        wound.HealWound(creature.CreatureData);
                        AugmentationSystem.ReapplyBonusEffects(creature.CreatureData, wound.WoundSlotId);
                    }
                }

                // For each recorded slot, every BodyPartWound on that slot is collected and then
                // removed. The slot's augmentation effects are cleared, and the slot is dropped
                // from both AugmentationMap and WoundSlotMap.
                foreach (var slot in processedSlots)
                {
                    effectsToRemove.Clear();
                    foreach (var effect in creature.CreatureData.EffectsController)
                    {
                        var wound = effect as BodyPartWound;
                        if (wound == null || wound.WoundSlotId != slot) continue;
                        effectsToRemove.Add(wound);
                    }

                    foreach (var effect in effectsToRemove) creature.CreatureData.EffectsController.Remove(effect);
                    AugmentationSystem.RemoveAllEffects(creature.CreatureData.EffectsController, slot);
                    creature.CreatureData.AugmentationMap.Remove(slot);
                    creature.CreatureData.WoundSlotMap.Remove(slot);
                }

                // On the heal-all path, and only for players, default wound slots are restored and
                // implicit effects and the bare-hand slot are set up again. This runs after the
                // slot removals above.
                if (player != null)
                {
                    AugmentationSystem.RestoreDefaultWoundSlots(player.Mercenary);
                    AugmentationSystem.ConfigureImplicitEffects(player.Mercenary.CreatureData);
                    CreatureSystem.SetBareHandSlot(player.Mercenary.CreatureData);
                }
            }

            // Unlike the heal roll, this roll uses a strict <. Each wound that is neither fixated
            // nor completely gone is fixated and given coefficients for the record's Duration. The
            // weight comes from the all key of FixWeights if present, otherwise from the wound's
            // DmgType key, otherwise from the global default. With FixWeights {all: 0.5}, every
            // wound gets 0.5 whatever its type.
            if (record.FixAllWoundsChance > 0 && Random.Range(0f, 1f) < record.FixAllWoundsChance)
            {
                var hasCommonWeight = record.FixWeights.TryGetValue("all", out var commonWeight);
                foreach (var effect in creature.CreatureData.EffectsController)
                {
                    var wound = effect as BodyPartWound;
                    if (wound == null || wound.IsFixated || wound.IsCompletelyGone)
                        continue;

                    var chance = Data.Global.WoundDefaultResolutionChance;
                    if (hasCommonWeight)
                        chance = commonWeight;
                    else if (record.FixWeights.TryGetValue(wound.DmgType, out var weight))
                        chance = weight;

                    wound.Fixate();
                    wound.ApplyCoefs(chance, record.Duration, true);
                }
            }

            // With Duration 0, the pain threshold level changes at once. With a positive Duration,
            // a negative PainValue adds a PainBlockerEffect and a positive one a
            // PainAmplifierEffect. A negative Duration applies no pain at all.
            if (record.PainValue != 0 && record.Duration == 0)
            {
                creature.CreatureData.PainThreshold.ChangeCurrentLevel(record.PainValue);
            }
            else if (record.PainValue != 0 && record.Duration > 0)
            {
                if (record.PainValue < 0)
                    creature.CreatureData.EffectsController.Add(new PainBlockerEffect(record.PainValue, record.Duration));
                else
                    creature.CreatureData.EffectsController.Add(new PainAmplifierEffect(record.PainValue, record.Duration));
            }
            
            // The value is added to the controller's total, so a negative QmorphosValue lowers it.
            if (record.QmorphosValue != 0)
            {
                var addedQmorph = record.QmorphosValue;
                qmorphosController.QmorphosValue += addedQmorph;
            }
            
            // Each entry changes that effect's progression level. A positive infectionEffect
            // change is skipped for creatures with IgnoreInfection, but negative changes still
            // apply.
            if (record.EffectProgression.Count > 0)
                foreach (var kv in record.EffectProgression)
                {
                    if(kv.Key == "infectionEffect" && kv.Value > 0 && creature.CreatureData.IgnoreInfection)
                        continue;
                    
                    StatusEffectsSystem.ChangeProgressionLevel(kv.Key, kv.Value, creature.CreatureData.EffectsController);
                }

            // For an instant change, IsIgnorePain is set from the sign before Health.Restore runs:
            // -10 sets it true and restores -10, while +10 sets it false. Timed positive values
            // add regeneration unless the creature has WoundEffectConsumeRegen, in which case
            // nothing is added. Timed negative values add a HealthDegenEffect.
            if (record.HealthValue != 0 && record.Duration == 0)
            {
                creature.CreatureData.PainThreshold.IsIgnorePain = record.HealthValue < 0;
                creature.CreatureData.Health.Restore(record.HealthValue);
            }
            else if (record.HealthValue != 0 && record.Duration > 0)
            {
                if (record.HealthValue > 0 && !creature.CreatureData.EffectsController.HasAnyEffect<WoundEffectConsumeRegen>())
                    creature.CreatureData.EffectsController.Add(new HealthRegenEffect(record.HealthValue, record.Duration));
                else if (record.HealthValue < 0)
                    creature.CreatureData.EffectsController.Add(new HealthDegenEffect(record.HealthValue, record.Duration));
            }

            // Starvation applies only to players, and restores by the amount MercenarySystem
            // derives from the record's StarvationValue, not by the raw value.
            if (player != null && record.StarvationValue != 0)
            {
                var starvationRestoreValue = MercenarySystem.GetStarvationRestoreValue(player.Mercenary, record.StarvationValue);
                creature.CreatureData.Starvation.Restore(starvationRestoreValue);
            }
            
            if(record.MaxHealthValue != 0)
                creature.CreatureData.Health.IncreaseMaxHealth(record.MaxHealthValue);

            // The cannibalism key only fires the creature's trigger here. BuffsSystem then applies
            // the record's buffs in general.
            if (record.Buffs.ContainsKey("cannibalism"))
                creature.ActivateCanibalizmTrigger();
            
            BuffsSystem.ConsumableBuffApply(creature, record);

            if (player != null) player.ApplyLevelUpOnConsumeItem(record.ItemClass);
        }

        /// <summary>
        /// Returns the first item, in storage order and then item order, whose ConsumableRecord has
        /// a positive HealthValue, or null if none does. Only Inventory.Storages are searched, not
        /// Slots.
        /// </summary>
        public static BasePickupItem GetHealingItem(Creature creature)
        {
            foreach (var itemStorage in creature.CreatureData.Inventory.Storages)
            foreach (var item in itemStorage.Items)
            {
                var consumableRecord = item.Record<ConsumableRecord>();
                if (consumableRecord != null && consumableRecord.HealthValue > 0) return item;
            }

            return null;
        }

        /// <summary>
        /// The bounds checks run before the indexer, so an out-of-range index returns false instead
        /// of throwing. With OverrideAmmo [a, none]: index 0 gives true, 1 gives false (literal
        /// none), and 2 or -1 give false.
        /// </summary>
        public static bool HasOverrideAmmo(WeaponRecord record, int index = 0)
        {
            return index <= record.OverrideAmmo.Count - 1 && index >= 0 && record.OverrideAmmo[index] != "none";
        }

        /// <summary>
        /// Locked items and items with different ids never merge. Beyond that, a merge is refused
        /// only when the target cannot take more units (it is not stackable, or it is a full stack)
        /// and either item has full usages. A full stack can therefore still accept an item when
        /// neither side has full usages, and a stack that is not full always qualifies.
        /// </summary>
        public static bool CanMerge(BasePickupItem itemFrom, BasePickupItem itemTo)
        {
            if (itemFrom.Locked || itemTo.Locked) return false;
            if (!itemFrom.Id.Equals(itemTo.Id)) return false;

            if ((!itemTo.IsStackable || itemTo.IsStackable && itemTo.IsFullStack) && (itemTo.HasFullUsages || itemFrom.HasFullUsages))
                return false;

            return true;
        }

        /// <summary>
        /// Merges itemFrom into itemTo in one of three cases. Non-stackable usable items combine
        /// their usages. Stackable non-usable items move units up to the target's free space.
        /// Stackable usable items combine usages and then recompute both stack counts from usage.
        /// Whenever itemFrom ends empty, emptyAfterMerge is set and itemFrom is removed from its
        /// storage. Returns false if CanMerge refuses, if either non-stackable side lacks a usable
        /// component, or if only one stackable item is usable.
        /// </summary>
        public static bool Merge(SpaceTime spaceTime, BasePickupItem itemFrom, BasePickupItem itemTo, ref bool emptyAfterMerge)
        {
            if (!CanMerge(itemFrom, itemTo)) return false;

            var fromUsable = itemFrom.Comp<UsableItemComponent>();
            var toUsable = itemTo.Comp<UsableItemComponent>();
            
            if (!itemTo.IsStackable)
            {
                if (toUsable == null || fromUsable == null) return false;
                // UpdateUsagesAtReStack performs the transfer. itemFrom counts as spent only when
                // its usage value has dropped to zero.
                itemTo.UpdateUsagesAtReStack(itemFrom);

                if (fromUsable.CurrentUsageValue == 0)
                {
                    emptyAfterMerge = true;
                    itemFrom.StackCount = 0;
                    itemFrom.Storage?.Remove(itemFrom);
                }

                return true;
            }

            if (!itemTo.IsUsable && !itemFrom.IsUsable)
            {
                // Tracing MaxStack 10 with itemTo at 7: there are 3 free slots. An itemFrom of 5
                // is too big, so 3 move and itemFrom keeps 2. An itemFrom of 2 fits, so itemTo
                // becomes 9 and itemFrom is emptied and removed. Expiry is updated in both
                // directions on a partial move, but only onto itemTo when itemFrom disappears.
                var freeSlots = (short)(itemTo.MaxStack - itemTo.StackCount);
                if (itemFrom.StackCount > freeSlots)
                {
                    emptyAfterMerge = false;
                    itemTo.UpdateExpireAtRestack(spaceTime, itemFrom);
                    itemFrom.UpdateExpireAtRestack(spaceTime, itemTo);

                    itemFrom.StackCount -= freeSlots;
                    itemTo.StackCount += freeSlots;
                }
                else
                {
                    emptyAfterMerge = true;
                    itemTo.UpdateExpireAtRestack(spaceTime, itemFrom);

                    itemTo.StackCount += itemFrom.StackCount;
                    itemFrom.StackCount = 0;
                    itemFrom.Storage?.Remove(itemFrom);
                }
                return true;
            }

            if (itemTo.IsStackable && itemTo.IsUsable && itemFrom.IsUsable)
            {
                // After usages are combined, each stack count is rebuilt as usage divided by the
                // per-unit maximum, rounded up: a CurrentUsageValue of 25 with MaxUsageValue 10
                // gives 3 units. itemFrom counts as empty when its usage is 0 or below or its
                // computed count is 0. It is then fully reset and removed.
                itemTo.UpdateUsagesAtReStack(itemFrom);

                toUsable.SetCurrentMax();
                fromUsable.SetCurrentMax();

                itemTo.StackCount = (short)Mathf.CeilToInt((float)toUsable.CurrentUsageValue / toUsable.MaxUsageValue);
                itemFrom.StackCount = (short)Mathf.CeilToInt((float)fromUsable.CurrentUsageValue / fromUsable.MaxUsageValue);

                if (fromUsable.CurrentUsageValue <= 0 || itemFrom.StackCount == 0)
                {
                    itemFrom.StackCount = 0;
                    fromUsable.CurrentUsageValue = 0;
                    fromUsable.SetCurrentMax();
                    emptyAfterMerge = true;

                    itemTo.UpdateExpireAtRestack(spaceTime, itemFrom);
                    itemFrom.Storage?.Remove(itemFrom);
                }
                else
                {
                    emptyAfterMerge = false;
                    itemTo.UpdateExpireAtRestack(spaceTime, itemFrom);
                    itemFrom.UpdateExpireAtRestack(spaceTime, itemTo);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies each effect key present in the DeviceRecord's UseEffect map, in a fixed order,
        /// and then spends one use of the item. Items without a DeviceRecord are ignored and not
        /// consumed. BreakPact clears the player's ultimate-skull entry and ultimate perk and
        /// refreshes the HUD. RevealMap explores the whole level. DestroyJammer hits each jammer
        /// obstacle. RevealQuasiCreatures marks every Quasimorph and QuasimorphBaron as spotted.
        /// </summary>
        public static void UseDevice(Mercenaries mercenaries, MapController mapController, MapObstacles mapObstacles,
            Creatures creatures, BasePickupItem item)
        {
            var record = item.Record<DeviceRecord>();
            if (record == null) return;
            var view = item.View<DeviceDescriptor>();
            if (view.UseSound != null)
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(view.UseSound);

            if (record.UseEffect.ContainsKey("BreakPact"))
            {
                mercenaries.MercToUltimateSkulls.Remove(creatures.Player.Mercenary.ProfileId);
                creatures.Player.Mercenary.CreatureData.RemoveUltimatePerk();
                UI.Get<DungeonHudScreen>().RefreshUltimatePerk();
            }

            if (record.UseEffect.ContainsKey("RevealMap")) mapController.ExploreLevelFull();
            if (record.UseEffect.ContainsKey("DestroyJammer"))
            {
                // Jammers are collected into their own list first, so mapObstacles.Remove never
                // runs while Obstacles is being enumerated.
                var jammers = new List<MapObstacle>();
                foreach (var mapObstacle in mapObstacles.Obstacles)
                    if (mapObstacle.Jammer != null)
                        jammers.Add(mapObstacle);

                foreach (var jammer in jammers)
                {
                    // Damage is max health plus armor, for example 50 + 10 = 60. The jammer is
                    // removed only if Injure reports it destroyed.
                    var dmgHitInfo = new DamageHitInfo
                    {
                        finalDmg = jammer.ObstacleHealth.MaxHealth + jammer.ObstacleHealth.Armor,
                        wasMiss = false
                    };

                    jammer.Injure(dmgHitInfo, out var isDestroyed, creatures.Player.CreatureData.Position);

                    if (isDestroyed)
                        mapObstacles.Remove(jammer);
                }
            }

            if (record.UseEffect.ContainsKey("RevealQuasiCreatures"))
                foreach (var monster in creatures.Monsters)
                    if (monster.CreatureData.CreatureClass == CreatureClass.Quasimorph ||
                        monster.CreatureData.CreatureClass == CreatureClass.QuasimorphBaron)
                    {
                        // Existing Spotted effects are removed first, so each monster ends up with
                        // only the new one, lasting the record's Duration.
                        monster.CreatureData.EffectsController.RemoveAllEffects<Spotted>();
                        monster.CreatureData.EffectsController.Add(new Spotted(record.Duration), true);
                    }

            ConsumeItem(item);
        }

        /// <summary>
        /// Places a placeable-device item at position and spends one unit of it. Returns false only
        /// when the item has no PlaceableDeviceRecord; the cell itself is not checked here, and
        /// CanPlaceObject performs that test. Mines become map entities. Turrets and cyborgs spawn
        /// as monsters and get turret bonuses. Quasi organs spawn without bonuses. Any other class
        /// spawns nothing but is still consumed and returns true.
        /// </summary>
        public static bool TryPlaceObject(PerkFactory perkFactory, Difficulty difficulty, Creatures creatures,
            RaidMetadata raidMetadata, TurnController turnController, MapEntities mapEntities, Creature user,
            BasePickupItem item, CellPosition position)
        {
            if (!IsPlaceableObject(item))
                return false;

            var itemClass = item.Record<PlaceableDeviceRecord>().ItemClass;

            switch (itemClass)
            {
                case ItemClass.Mine:
                    {
                        var view = item.View<PlaceableDeviceDescriptor>();
                        var mine = MapEntityFactory.Instance.CreateMine(item, position);
                        MapEntitiesSystem.SpawnEntity(turnController, mapEntities, creatures, mine);
                        break;
                    }
                case ItemClass.Turret:
                case ItemClass.Cyborg:
                    {
                        var placedMonster =
                            SpawnPlaceableMonster(perkFactory, difficulty, creatures, raidMetadata, turnController, user,
                                item, position);

                        // Bonuses come from the player's mercenary, not from user. A nonzero
                        // health bonus reinitializes health at MaxValue plus the bonus, for
                        // example 100 + 25 = 125.
                        var bonusHp = creatures.Player.Mercenary.CreatureData.GetTurretHealth();
                        placedMonster.CreatureData.BaseOverallDmgMult = creatures.Player.Mercenary.CreatureData.GetTurretDamageMult();

                        if (bonusHp != 0)
                            placedMonster.CreatureData.Health.Reinitialize(placedMonster.CreatureData.Health.MaxValue +
                                                                       bonusHp);
                        break;
                    }
                case ItemClass.QuasiOrgan:
                    {
                        SpawnPlaceableMonster(perkFactory, difficulty, creatures, raidMetadata, turnController, user,
                            item, position);
                        break;
                    }
            }

            ConsumeItem(item);
            return true;
        }

        /// <summary>
        /// Spawns the record's TargetObjectId mob at position, passing user as the last argument. A
        /// sound plays only if the player can see the new monster: the descriptor's DeploySB in
        /// user's sound context, or the stock turret deploy UI sound when DeploySB is missing. The
        /// monster then takes user's alliance.
        /// </summary>
        private static Monster SpawnPlaceableMonster(PerkFactory perkFactory, Difficulty difficulty,
            Creatures creatures, RaidMetadata raidMetadata, TurnController turnController, Creature user,
            BasePickupItem item, CellPosition position)
        {
            var record = item.Record<PlaceableDeviceRecord>();
            var placedMonster = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController,
                record.TargetObjectId, position, -1, true, -1, false, -1, -1, null, "", "", "", user);
            if (placedMonster.IsSeenByPlayer)
            {
                var view = item.View<PlaceableDeviceDescriptor>();
                if (view.DeploySB != null)
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(
                        user.GetSoundContext(), view.DeploySB);
                else
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                        SingletonMonoBehaviour<SoundsStorage>.Instance.DeployTurret);
            }

            placedMonster.CreatureData.CreatureAlliance = user.CreatureData.CreatureAlliance;

            return placedMonster;
        }

        /// <summary>
        /// An item counts as placeable exactly when it has a PlaceableDeviceRecord. TryPlaceObject
        /// relies on this check before reading that record unguarded.
        /// </summary>
        public static bool IsPlaceableObject(BasePickupItem item)
        {
            return item.Record<PlaceableDeviceRecord>() != null;
        }

        /// <summary>
        /// A cell accepts a placed object only if it is floor, does not block passage, and holds
        /// neither a creature nor a map entity.
        /// </summary>
        public static bool CanPlaceObject(MapGrid mapGrid, Creatures creatures, MapEntities mapEntities,
            CellPosition cellPosition)
        {
            var cell = mapGrid.GetCell(cellPosition);

            return cell.IsFloor && !cell.IsObjBlockPass && creatures.GetCreature(cellPosition.X, cellPosition.Y) == null &&
                   mapEntities.Get(cellPosition.X, cellPosition.Y) == null;
        }

        /// <summary>
        /// Revives a matching corpse at cell as a monster on user's side. Returns false with
        /// creature null when there is no PlaceableDeviceRecord or no matching corpse. The monster
        /// is spawned from the corpse's mob class with its body type, skin, hair and faction. It
        /// then takes every item from the corpse containers, and the corpse obstacle is removed
        /// before the resurrection event is raised. The kit item itself is not consumed in this
        /// method.
        /// </summary>
        public static bool UseResurrectKit(PerkFactory perkFactory, Difficulty difficulty, TurnController turnController,
            Creatures creatures, RaidMetadata raidMetadata, MapObstacles mapObstacles,
            BasePickupItem item, Creature user, MapCell cell, out Monster creature)
        {
            creature = null;
            var deviceRecord = item.Record<PlaceableDeviceRecord>();
            if (deviceRecord == null)
                return false;

            var corpse = TakeValidCorpse(mapObstacles, deviceRecord, cell.Position);

            if (corpse == null)
                return false;

            creature = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController,
                corpse.CorpseStorage.CreatureData.MobClassId,
                new CellPosition(cell.Position.X, cell.Position.Y), specificBodyTypeId: corpse.CorpseStorage.CreatureData.BodyTypeId,
                skinIndex: corpse.CorpseStorage.CreatureData.SkinIndex,
                hairType: corpse.CorpseStorage.CreatureData.HairType, hairColor: corpse.CorpseStorage.CreatureData.HairColorHex, factionId: corpse.CorpseStorage.CreatureData.FactionId);

            creature.CreatureData.CreatureAlliance = user.CreatureData.CreatureAlliance;

            // The while loop depends on AddItem taking storage.First out of the corpse storage;
            // otherwise Empty would never become true.
            foreach (var storage in corpse.CorpseStorage.CreatureData.Inventory.AllContainers)
                while (!storage.Empty)
                    creature.AddItem(storage.First);

            // Rendering is refreshed once, after all items have been transferred, so the new
            // monster shows its inherited gear.
            creature.Creature3dView.RefreshItemsRender(false);

            mapObstacles.Remove(corpse);
            creatures.RaiseCreatureRessurected(creature.CreatureData);

            return true;
        }

        /// <summary>
        /// Returns the first obstacle at position holding a corpse whose CreatureClass, converted
        /// to text, equals the record's TargetObjectId, or null. It only finds the corpse;
        /// UseResurrectKit removes it.
        /// </summary>
        public static MapObstacle TakeValidCorpse(MapObstacles mapObstacles, PlaceableDeviceRecord record, CellPosition position)
        {
            foreach (var obstacle in mapObstacles.RaycastMapObstacles(position.X, position.Y))
            {
                if (obstacle.CorpseStorage == null)
                    continue;

                if (record.TargetObjectId == obstacle.CorpseStorage.CreatureData.CreatureClass.ToString())
                    return obstacle;
            }

            return null;
        }

        /// <summary>
        /// Appends to items without clearing it first. An item qualifies when its
        /// PlaceableDeviceRecord has ItemClass ScienceBarter.
        /// </summary>
        public static void GetAllResurrectKits(Inventory inventory, List<BasePickupItem> items)
        {
            foreach (var itemStorage in inventory.AllContainers)
            foreach (var pickupItem in itemStorage.Items)
            {
                var deviceRecord = pickupItem.Record<PlaceableDeviceRecord>();
                if (deviceRecord == null) continue;
                if (deviceRecord.ItemClass != ItemClass.ScienceBarter) continue;
                items.Add(pickupItem);
            }
        }

        /// <summary>
        /// Gives ExpAmount to at most ExpPerkCount perks. With isUse false, the item's count is
        /// left alone. Eligible perks are passive or trigger perks that have a next perk. If
        /// AllowedPerkIds contains all, every such perk qualifies; otherwise a perk id must contain
        /// one of the allowed ids as a substring. Random removals trim the list: 5 eligible perks
        /// with ExpPerkCount 2 lose three at random.
        /// </summary>
        public static bool UseExpGainer(BasePickupItem item, Mercenary mercenary, PerkFactory perkFactory, bool isUse = true)
        {
            if (!item.Is<ExpGainerRecord>()) return false;

            if (isUse)
            {
                // The item is removed only when the count hits exactly zero after the decrement.
                item.StackCount--;
                if (item.StackCount == 0)
                    item.Storage?.Remove(item);
            }

            var view = item.View<ExpGainerDescriptor>();
            if (view.CustomUseSound != null)
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(view.CustomUseSound);

            var record = item.Record<ExpGainerRecord>();
            var eligiblePerks = new List<string>();
            if (record.AllowedPerkIds.Contains("all"))
                foreach (var perk in mercenary.CreatureData.Perks)
                {
                    if (string.IsNullOrEmpty(perk.NextPerkId)) continue;
                    if (perk.PerkType != PerkType.Passive && perk.PerkType != PerkType.Trigger) continue;
                    eligiblePerks.Add(perk.PerkId);
                }
            else
                foreach (var perk in mercenary.CreatureData.Perks)
                {
                    if (string.IsNullOrEmpty(perk.NextPerkId)) continue;
                    if (perk.PerkType != PerkType.Passive && perk.PerkType != PerkType.Trigger) continue;
                    var contains = false;
                    foreach (var id in record.AllowedPerkIds)
                        if (perk.PerkId.Contains(id))
                        {
                            contains = true;
                            break;
                        }

                    if (contains) eligiblePerks.Add(perk.PerkId);
                }

            while (eligiblePerks.Count > record.ExpPerkCount)
                eligiblePerks.RemoveAt(Random.Range(0, eligiblePerks.Count));

            PerkSystem.AddExpToMultiplePerks(eligiblePerks, record.ExpAmount, mercenary, perkFactory);
            return true;
        }

        /// <summary>
        /// Uses repair on target. Nothing changes if target has no breakable component, is locked
        /// or unbreakable, if repair is not a repair item, or if the repair neither covers target's
        /// category nor appears in target's RepairItemIds. Amounts are scaled by the durability
        /// multiplier and rounded, for example 30 x 1.5 = 45; an item matching both weapon and
        /// armor is scaled twice. If Restore leaves MaxPenaltyPercent at 1 or more, the result is
        /// false with disassembleToTrash set, and repair is not consumed.
        /// </summary>
        public static bool Repair(BasePickupItem target, BasePickupItem repair, Inventory inventory, out bool disassembleToTrash)
        {
            var targetBreakable = target.Comp<BreakableItemComponent>();
            disassembleToTrash = false;
            if (targetBreakable == null || !repair.Is<RepairRecord>() || target.Locked || targetBreakable.Unbreakable) return false;

            var targetRecord = target.Record<BreakableItemRecord>();
            var repairRecord = repair.Record<RepairRecord>();
            if (!repairRecord.IsValidCategory(target))
                if (targetRecord.RepairItemIds == null || !targetRecord.RepairItemIds.Contains(repairRecord.Id))
                    return false;

            var restoreAmount = repairRecord.RestoreAmount;
            var maxCapacity = repairRecord.MaxCapacity;

            if (target.Is<WeaponRecord>())
            {
                var mult = ItemFactory.Instance.WeaponDurabilityMult;
                restoreAmount = Mathf.RoundToInt(restoreAmount * mult);
                maxCapacity = Mathf.RoundToInt(maxCapacity * mult);
            }

            if (target.IsType<IArmorRecord>())
            {
                var mult = ItemFactory.Instance.ArmorDurabilityMult;
                restoreAmount = Mathf.RoundToInt(restoreAmount * mult);
                maxCapacity = Mathf.RoundToInt(maxCapacity * mult);
            }

            targetBreakable.Restore(restoreAmount, maxCapacity);

            // This check runs after Restore, so target has already been changed when the false
            // result is returned.
            if (targetBreakable.MaxPenaltyPercent >= 1f)
            {
                disassembleToTrash = true;
                return false;
            }

            ConsumeItem(repair);

            // For an equipped backpack record that grants a servo arm, the servo arm slot is
            // resized to 2 by 1 if the inventory has none yet.
            if (inventory != null && target.Is<BackpackRecord>() && target.Record<BackpackRecord>().AddServoArm)
                if (inventory.BackpackSlot.First == target && !inventory.HasServoArm)
                    inventory.ResizeStorage(inventory.ServoArmSlot, 2, 1, null);

            return true;
        }

        /// <summary>
        /// Applies the same acceptance rules as Repair without changing anything. It cannot foresee
        /// the penalty check that makes Repair fail after restoring.
        /// </summary>
        public static bool CanRepair(BasePickupItem target, BasePickupItem repair)
        {
            var targetBreakable = target.Comp<BreakableItemComponent>();
            if (targetBreakable == null || !repair.Is<RepairRecord>() || target.Locked || targetBreakable.Unbreakable) return false;

            var targetRecord = target.Record<BreakableItemRecord>();
            var repairRecord = repair.Record<RepairRecord>();
            return repairRecord.IsValidCategory(target) || targetRecord.RepairItemIds != null && targetRecord.RepairItemIds.Contains(repairRecord.Id);
        }

        /// <summary>
        /// True when a transformation recipe exists for the item's id and the item is either not
        /// breakable or not broken.
        /// </summary>
        public static bool CanDisassemble(BasePickupItem item)
        {
            var transformationRecord = Data.ItemTransformation.GetRecord(item.Id);
            var breakable = item.Comp<BreakableItemComponent>();
            return transformationRecord != null && (breakable == null || !breakable.IsBroken);
        }

        /// <summary>
        /// Turns toDisassembleCount units into the recipe's outputs; a value of -1, or a stack
        /// smaller than that, uses the whole stack. Source units are removed first. Each output
        /// entry then rolls once per source unit, repeated entry-count times: 3 units with entry
        /// count 2 at chance 0.5 make six rolls. itemsBox or guaranteed set the chance to 1. Each
        /// result goes into inventory, or into itemsWithoutStorage when inventory is null or
        /// refuses it.
        /// </summary>
        public static bool Disassemble(BasePickupItem item, Inventory inventory, out List<BasePickupItem> itemsWithoutStorage, int toDisassembleCount = -1, bool guaranteed = false)
        {
            var transformationRecord = Data.ItemTransformation.GetRecord(item.Id);
            itemsWithoutStorage = new List<BasePickupItem>();
            if (transformationRecord == null) return false;

            var itemCount = item.StackCount;
            // Partial case: a stack of 5 with toDisassembleCount 2 leaves 3, and
            // ChangeStacksCapacity is told 2 units went. Otherwise itemCount keeps the full stack
            // size read above, and the stack is zeroed.
            if (toDisassembleCount != -1 && item.StackCount >= toDisassembleCount)
            {
                itemCount = (short)toDisassembleCount;
                item.StackCount -= itemCount;

                if (item.IsUsable)
                {
                    var usableComp = item.Comp<UsableItemComponent>();
                    usableComp.ChangeStacksCapacity(itemCount);
                }
            }
            else
            {
                item.StackCount = 0;
            }

            if (item.StackCount == 0)
            {
                item.Storage?.Remove(item);
            }

            var chance = Data.Global.SpawnItemOnDisassembleChance;
            if (item.Id.Equals("itemsBox") || guaranteed) chance = 1f;

            foreach (var toSpawn in transformationRecord.OutputItems)
            {
                var spawnCount = 0;

                for (var i = 0; i < toSpawn.Count; i++)
                {
                    var randomCount = 0;
                    for (var j = 0; j < itemCount; j++)
                        if (Random.Range(0f, 1f) <= chance)
                            randomCount++;

                    // For the item whose id is Data.Global.DeathGiftId, an output that is ammo
                    // replaces the rolls with one maximum ammo stack per repeat, so an entry count
                    // of 2 yields two stacks' worth.
                    if (item.Id.Equals(Data.Global.DeathGiftId))
                    {
                        var ammoRecord = Data.Items.GetSimpleRecord<AmmoRecord>(toSpawn.ItemId, true);
                        var ammoStackSpawn = ItemFactory.Instance.GetMaxStackSize(ammoRecord);
                        if (ammoRecord != null) randomCount = ammoStackSpawn;
                    }

                    spawnCount += randomCount;
                }

                // spawnCount is cut into stacks no bigger than MaxStack: 23 with MaxStack 10 gives
                // 10, 10 and 3. Usable stacks get their usage filled.
                while (spawnCount > 0)
                {
                    var newItem = ItemFactory.Instance.CreateForInventory(toSpawn.ItemId);
                    if (spawnCount > newItem.MaxStack)
                    {
                        newItem.StackCount = newItem.MaxStack;
                        spawnCount -= newItem.StackCount;
                    }
                    else
                    {
                        newItem.StackCount = (short)spawnCount;
                        spawnCount = 0;
                    }

                    if (newItem.IsUsable)
                        newItem.Comp<UsableItemComponent>().FillAllCapacity(newItem.StackCount);

                    newItem.ExaminedItem = false;

                    if (inventory == null || !inventory.TakeOrEquip(newItem, false))
                        itemsWithoutStorage.Add(newItem);
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a weapon's loaded ammo back into ammo items. Returns false for non-weapons and for
        /// weapons that need no ammo or are empty. Grenade launchers go to UnloadLauncher.
        /// Otherwise CurrentAmmo is emitted in stacks of the ammo type's MaxStack: 45 rounds with
        /// MaxStack 30 give 30 and then 15. Each stack goes into inventory, or is stacked on the
        /// floor storage if refused.
        /// </summary>
        public static bool UnloadWeapon(BasePickupItem item, Inventory inventory, ItemStorage itemOnFloor)
        {
            if (!item.Is<WeaponRecord>()) return false;
            var record = item.Record<WeaponRecord>();
            var weapon = item.Comp<WeaponComponent>();
            if (!weapon.RequireAmmo || weapon.CurrentAmmo == 0) return false;

            if (record.WeaponClass == WeaponClass.GrenadeLauncher)
                return UnloadLauncher(item, inventory, itemOnFloor);

            BasePickupItem newItem = null;
            do
            {
                newItem = ItemFactory.Instance.CreateForInventory(weapon.CurrentAmmoType.Id);
                newItem.ExaminedItem = false;
                if (weapon.CurrentAmmo > newItem.MaxStack)
                {
                    newItem.StackCount = newItem.MaxStack;
                    weapon.CurrentAmmo -= newItem.StackCount;
                }
                else
                {
                    newItem.StackCount = weapon.CurrentAmmo;
                    weapon.CurrentAmmo = 0;
                }

                if (inventory == null || !inventory.TakeOrEquip(newItem, false))
                    ItemOnFloorSystem.StackItemOnFloor(newItem, itemOnFloor);
            } while (weapon.CurrentAmmo > 0);

            return true;
        }

        /// <summary>
        /// Applies a datadisk unlock. When something new is unlocked, it notifies, counts a
        /// ChipUnlock statistic and removes the disk from its storage. An already-unlocked
        /// mercenary, class or single item leaves the disk in place. Mercenary unlocks also clone
        /// that mercenary. Weapons also unlock a default grenade or default ammo, even when the
        /// weapon was already unlocked. An armor piece in an armor set unlocks the whole first
        /// matching set.
        /// </summary>
        public static void UnlockDatadisk(Mercenaries mercenaries, SpaceTime spaceTime, MagnumProjects magnumProjects,
            Statistics statistics, MagnumCargo magnumCargo, Difficulty difficulty, PerkFactory perkFactory, BasePickupItem item)
        {
            var record = item .Record<DatadiskRecord>();
            var datadisk = item.Comp<DatadiskComponent>();

            // Adds datadisk.UnlockId only if it is absent; when it is already present, nothing
            // happens and the disk stays in storage.
            void UnlockItem()
            {
                if (magnumCargo.UnlockedProductionItems.IndexOf(datadisk.UnlockId) == -1)
                {
                    magnumCargo.UnlockedProductionItems.Add(datadisk.UnlockId);
                    UI.Staff.NotificationPanel.AddUnlockDatadiskNotify(item);
                    statistics.IncreaseStatistic(StatisticType.ChipUnlock, 1);
                    item.Storage.Remove(item);
                }
            }
            
            switch (record.UnlockType)
            {
                case DatadiskUnlockType.Mercenary:
                    if (mercenaries.UnlockedMercenaries.IndexOf(datadisk.UnlockId) == -1)
                    {
                        mercenaries.UnlockedMercenaries.Add(datadisk.UnlockId);
                        MercenarySystem.CloneMercenary(spaceTime, magnumProjects, mercenaries, datadisk.UnlockId, false, difficulty, perkFactory, false);
                        UI.Staff.NotificationPanel.AddUnlockDatadiskNotify(item);
                        statistics.IncreaseStatistic(StatisticType.ChipUnlock, 1);
                        item.Storage.Remove(item);
                    }

                    break;
                case DatadiskUnlockType.MercenaryClass:
                    if (mercenaries.UnlockedClasses.IndexOf(datadisk.UnlockId) == -1)
                    {
                        mercenaries.UnlockedClasses.Add(datadisk.UnlockId);
                        UI.Staff.NotificationPanel.AddUnlockDatadiskNotify(item);
                        statistics.IncreaseStatistic(StatisticType.ChipUnlock, 1);
                        item.Storage.Remove(item);
                    }

                    break;
                case DatadiskUnlockType.ProductionItem:
                    // The unlock id must resolve to a CompositeItemRecord. Its component records
                    // choose the branch, with the weapon record checked first.
                    var comp = Data.Items.GetRecord(datadisk.UnlockId) as CompositeItemRecord;
                    var weaponRecord = comp.GetRecord<WeaponRecord>();
                    var headwearRecord = comp.GetRecord<HelmetRecord>();
                    var armorRecord = comp.GetRecord<ArmorRecord>();
                    var needLegsRecord = comp.GetRecord<LeggingsRecord>();
                    var needBootsRecord = comp.GetRecord<BootsRecord>();

                    if (weaponRecord != null)
                    {
                        UnlockItem();
                        // A launcher unlocks its DefaultGrenadeId. Other weapons unlock
                        // DefaultAmmoId only when RequiredAmmo is set.
                        if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher)
                        {
                            if (magnumCargo.UnlockedProductionItems.IndexOf(weaponRecord.DefaultGrenadeId) == -1)
                            {
                                magnumCargo.UnlockedProductionItems.Add(weaponRecord.DefaultGrenadeId);
                            }
                        }
                        else if (!string.IsNullOrEmpty(weaponRecord.RequiredAmmo))
                        {
                            if (magnumCargo.UnlockedProductionItems.IndexOf(weaponRecord.DefaultAmmoId) == -1)
                            {
                                magnumCargo.UnlockedProductionItems.Add(weaponRecord.DefaultAmmoId);
                            }
                        }
                    }
                    else if (headwearRecord != null || armorRecord != null || needLegsRecord != null || needBootsRecord != null)
                    {
                        var isSet = false;
                        var sets = new List<ArmorSetRecord>(Data.ArmorSets.Records);
                        for (var i = 0; i < sets.Count; i++)
                        {
                            // The first set containing the id wins. The notification, statistic
                            // and disk removal happen even if every set item was already unlocked,
                            // and only missing set items are added.
                            if (sets[i].Items.Contains(datadisk.UnlockId))
                            {
                                UI.Staff.NotificationPanel.AddUnlockDatadiskNotify(item);
                                statistics.IncreaseStatistic(StatisticType.ChipUnlock, 1);
                                item.Storage.Remove(item);

                                isSet = true;
                                for (var j = 0; j < sets[i].Items.Count; j++)
                                {
                                    var setItem = sets[i].Items[j];
                                    if(magnumCargo.UnlockedProductionItems.Contains(setItem)) continue;
                                    magnumCargo.UnlockedProductionItems.Add(setItem);
                                }                                
                                break;
                            }
                        }

                        if (!isSet)
                            UnlockItem();
                    }
                    else
                    {
                        UnlockItem();
                    }
                    break;
            }
        }

        /// <summary>
        /// Brings consumable, fixation medicine, placeable device and repair stacks back within
        /// their limit: the base max stack plus the consumables bonus. SetMaxStack is applied to
        /// each such item. A stack above the limit is capped, and its surplus is recorded per id
        /// and then poured into same-id stacks with room, with any rest placed in new stacks. With
        /// limit 10 and stacks of 14 and 3, the 14 becomes 10 and the 3 becomes 7.
        /// </summary>
        public static void FixStacksCount(ItemStorage storage)
        {
            _consumablesCache.Clear();
            var consumablesBonus = ItemFactory.Instance.ConsumablesStackBonus;
            void FixItemCount(BasePickupItem pickupItem, IStackableRecord record)
            {
                var maxSize = (short)(ItemFactory.Instance.GetMaxStackSize(record) + consumablesBonus);
                if (pickupItem.StackCount <= maxSize)
                {
                    pickupItem.SetMaxStack(maxSize);
                    return;
                }

                // The surplus is accumulated per id, so several oversized stacks of one item add
                // to a single total.
                var addToCacheCount = pickupItem.StackCount - maxSize;
                if (_consumablesCache.ContainsKey(pickupItem.Id))
                    _consumablesCache[pickupItem.Id] += addToCacheCount;
                else
                    _consumablesCache.Add(pickupItem.Id, addToCacheCount);

                pickupItem.SetMaxStack(maxSize);
                pickupItem.StackCount = pickupItem.MaxStack;

                // The cut-off unit count is passed to FixValuesAfterReStack so the usable
                // component can be adjusted for the capped stack.
                var compUsable = pickupItem.Comp<UsableItemComponent>();
                if (compUsable != null && pickupItem.IsUsable)
                    compUsable.FixValuesAfterReStack(addToCacheCount);
            }

            foreach (var pickupItem in storage.Items)
            {
                if (pickupItem.Is<ConsumableRecord>())
                    FixItemCount(pickupItem, pickupItem.Record<ConsumableRecord>());

                if (pickupItem.Is<FixationMedicineRecord>())
                    FixItemCount(pickupItem, pickupItem.Record<FixationMedicineRecord>());

                if (pickupItem.Is<PlaceableDeviceRecord>())
                    FixItemCount(pickupItem, pickupItem.Record<PlaceableDeviceRecord>());
                
                if (pickupItem.Is<RepairRecord>())
                    FixItemCount(pickupItem, pickupItem.Record<RepairRecord>());
            }

            foreach (var iidToCount in _consumablesCache)
            {
                var remain = iidToCount.Value;
                if (storage.Items.Count != 0)
                {
                    foreach (var pickupItem in storage.Items)
                    {
                        if(pickupItem.Id != iidToCount.Key) continue;
                            
                        // If the whole surplus fits, it is added and pouring stops. Otherwise this
                        // stack is filled and the rest carried on: a surplus of 6 into a 7/10
                        // stack takes 3 and carries 3. Capped stacks are already full and take
                        // nothing.
                        if (pickupItem.StackCount + remain <= pickupItem.MaxStack)
                        {
                            pickupItem.StackCount += (short)remain;
                            remain = 0;
                            break;
                        }
                        
                        remain -= pickupItem.MaxStack - pickupItem.StackCount;
                        pickupItem.StackCount = pickupItem.MaxStack;
                    }
                }

                // Any surplus left after pouring becomes new stacks, each no bigger than MaxStack,
                // with usage filled for their count, added through AddItemAndReshuffleOptional.
                while (remain > 0)
                {
                    var newItem = ItemFactory.Instance.CreateForInventory(iidToCount.Key);
                    var usable = newItem.Comp<UsableItemComponent>();

                    if (remain > newItem.MaxStack)
                    {
                        newItem.StackCount = newItem.MaxStack;
                        remain -= newItem.MaxStack;
                    }
                    else
                    {
                        newItem.StackCount = (short)remain;
                        remain = 0;
                    }

                    if (usable != null && newItem.IsUsable) 
                        usable.FillAllCapacity(newItem.StackCount);
                    storage.AddItemAndReshuffleOptional(newItem);
                }
            }

            _consumablesCache.Clear();
        }

        /// <summary>
        /// Resets the max durability of weapons and armor in storage to the record maximum times
        /// the current weapon or armor multiplier, rounded: 200 x 0.75 = 150. Unlike
        /// RepairItemIfBreakable, which passes true, this passes false to SetMaxDurability.
        /// </summary>
        public static void FixItemDurability(ItemStorage storage)
        {
            var weaponMult = ItemFactory.Instance.WeaponDurabilityMult;
            var armorMult = ItemFactory.Instance.ArmorDurabilityMult;

            foreach (var pickupItem in storage.Items)
                if (pickupItem.Is<WeaponRecord>() || pickupItem.IsType<IArmorRecord>())
                {
                    var breakable = pickupItem.Comp<BreakableItemComponent>();
                    var record = pickupItem.Record<BreakableItemRecord>();
                    if (record != null && breakable != null)
                    {
                        var mult = pickupItem.Is<WeaponRecord>() ? weaponMult : armorMult;
                        breakable.SetMaxDurability(Mathf.RoundToInt(record.MaxDurability * mult), false);
                    }
                }
        }

        /// <summary>
        /// Runs RepairItemIfBreakable on every item in the mercenary's storages, and on the First
        /// item of each non-empty slot.
        /// </summary>
        public static void RepairAllItems(Mercenary mercenary)
        {
            foreach (var itemStorage in mercenary.CreatureData.Inventory.Storages)
            foreach (var pickupItem in itemStorage.Items)
                RepairItemIfBreakable(pickupItem);

            foreach (var itemStorage in mercenary.CreatureData.Inventory.Slots)
                if (!itemStorage.Empty)
                    RepairItemIfBreakable(itemStorage.First);
        }

        /// <summary>
        /// Does nothing unless both items are usable. splitedItem's StackCount is handed to
        /// SplitItem, so it must already hold the split-off size.
        /// </summary>
        public static void TrySplitUsable(BasePickupItem item, BasePickupItem splitedItem)
        {
            if (!item.IsUsable || !splitedItem.IsUsable) return;
            var usable = item.Comp<UsableItemComponent>();
            var splitUsable = splitedItem.Comp<UsableItemComponent>();
            usable.SplitItem(splitUsable, splitedItem.StackCount);
        }

        /// <summary>
        /// Breakables that are neither weapon nor armor are fully repaired. Weapons and armor
        /// instead get their max durability reset to the record value times the multiplier, with
        /// true passed. record is read only on that path, so it must exist for weapons and armor.
        /// </summary>
        public static void RepairItemIfBreakable(BasePickupItem item)
        {
            var breakable = item.Comp<BreakableItemComponent>();
            var record = item.Record<BreakableItemRecord>();
            if (breakable != null)
                if (!item.Is<WeaponRecord>() && !item.IsType<IArmorRecord>())
                {
                    breakable.RepairFull();
                }
                else
                {
                    var multiplier = item.Is<WeaponRecord>()
                        ? ItemFactory.Instance.WeaponDurabilityMult
                        : ItemFactory.Instance.ArmorDurabilityMult;
                    breakable.SetMaxDurability(Mathf.RoundToInt(record.MaxDurability * multiplier), true);
                }
        }

        /// <summary>
        /// Returns false for the item in the inventory's bare-hands slot, for null, for a weapon
        /// whose traits contain BUnthrowable, for a ThrowRange of 0 or less, and for locked items.
        /// Finding the BUnthrowable trait blocks throwing on its own; its stored bool value is
        /// discarded.
        /// </summary>
        public static bool CanThrowWeapon(BasePickupItem weaponItem, Inventory inventory = null)
        {
            if(inventory != null && inventory.BareHandsSlot.First == weaponItem)
                return false;
            
            return weaponItem != null
                   && !ItemTraitSystem.TryGetValue<bool>(weaponItem.Comp<WeaponComponent>().Traits, "BUnthrowable", out _)
                   && weaponItem.Record<WeaponRecord>().ThrowRange > 0
                   && !weaponItem.Locked;
        }

        /// <summary>
        /// Returns TotalWeight plus loaded rounds times the ammo type's weight. Locked weapons use
        /// LastReloadAmount instead of CurrentAmmo. TotalWeight 3.5 with 30 rounds at 0.02 gives
        /// 4.1. Null returns 0, and non-weapons return TotalWeight alone.
        /// </summary>
        public static float CalcWeaponWeight(BasePickupItem item)
        {
            if (item == null)
                return 0f;

            if (item.Record<WeaponRecord>() == null)
                return item.TotalWeight;

            var weapon = item.Comp<WeaponComponent>();
            var result = item.TotalWeight;
            
            if (weapon.RequireAmmo && weapon.CurrentAmmoType != null)
            {
                var currentAmmoOrLastReload =
                    item.Locked ? weapon.LastReloadAmount : weapon.CurrentAmmo;
                result += currentAmmoOrLastReload * weapon.CurrentAmmoType.Weight;
            }

            return result;
        }

        /// <summary>
        /// Non-backpacks return 0. When an ExtendedHeightComp is present, its ExtendedHeight
        /// replaces the record height.
        /// </summary>
        public static int GetBackpackHeight(BasePickupItem item)
        {
            var backpackRecord = item.Record<BackpackRecord>();
            var extendedComponent = item.Comp<ExtendedHeightComp>();

            if (backpackRecord == null) return 0;

            return extendedComponent?.ExtendedHeight ?? backpackRecord.Height;
        }
        
        /// <summary>
        /// Scales the record height by the difficulty preset's BackpacksSize: 4 under X3 gives 12.
        /// Any size not listed keeps the base height.
        /// </summary>
        public static int GetBackpackHeight(BackpackRecord record, Difficulty difficulty)
        {
            switch (difficulty.Preset.BackpacksSize)
            {
                case BackpackSize.X2:
                    return record.Height * 2;
                case BackpackSize.X3:
                    return record.Height * 3;
                case BackpackSize.X4:
                    return record.Height * 4;
                default:
                    return record.Height;
            }
        }

        /// <summary>
        /// Takes the largest WeaponCastsCount across the weapon's firemodes. A weapon with no
        /// firemodes returns int.MinValue.
        /// </summary>
        public static int GetMaxWeaponCasts(WeaponRecord record)
        {
            var result = int.MinValue;
            foreach (var firemode in record.Firemodes)
            {
                var firemodeRecord = Data.Firemodes.GetRecord(firemode);
                result = Mathf.Max(result, firemodeRecord.WeaponCastsCount);
            }

            return result;
        }
        
        /// <summary>
        /// Repeats UnloadWeapon's ammo checks and also requires a grenade launcher. Each loaded
        /// grenade id becomes one new unexamined item, taken into inventory or otherwise added to
        /// the floor storage. The loaded ids are then cleared and CurrentAmmo set to 0.
        /// </summary>
        private static bool UnloadLauncher(BasePickupItem item, Inventory inventory, ItemStorage itemsOnFloor)
        {
            var record = item.Record<WeaponRecord>();
            var weapon = item.Comp<WeaponComponent>();
            if (!weapon.RequireAmmo || weapon.CurrentAmmo == 0 || record.WeaponClass != WeaponClass.GrenadeLauncher) return false;

            var launcher = item.Comp<LauncherComponent>();
            foreach (var grenadeId in launcher.LoadedGrenadesIds)
            {
                var newItem = ItemFactory.Instance.CreateForInventory(grenadeId);
                newItem.ExaminedItem = false;

                if (inventory == null || !inventory.TakeOrEquip(newItem, false))
                    itemsOnFloor.AddItemAndReshuffleOptional(newItem);
            }

            launcher.LoadedGrenadesIds.Clear();
            weapon.CurrentAmmo = 0;
            return true;
        }
    }
}
