/*
 * Manages the Magnum ship's cargo: a list of ShipCargo storages, each paired by index with a Tab,
 * plus a separate RecyclingStorage. Create configures the tabs from per-index data records and can
 * also seed unlocked receipts and recycling times. Most adding, both here and from the production
 * code, goes through AddCargo. It picks a storage (the first cargo, a given storage, or a tab
 * chosen by FilterCargo), tries to merge into existing items, and otherwise places the item or
 * grows the storage. Recycling takes two steps: StartRecycle sets a finish time, and Update calls
 * FinishRecycle once it is due, which takes the batch apart and adds random resource compensation.
 * Other methods return shuttle items, remove, find or count items, and generate starting
 * equipment.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public static class MagnumCargoSystem
    {
        public static MagnumCargo Create(SpaceTime spaceTime, bool initContent)
        {
            MagnumCargo cargo = new MagnumCargo();

            for (int i = 0; i < cargo.Tabs.Count; i++)
            {
                // Tab records are looked up by the tab index as a string; a tab with no record
                // keeps the values it was constructed with.
                MagnumCargoTabRecord record = Data.MagnumCargoTabs.GetRecord(i.ToString(), true);
                if (record != null)
                {
                    cargo.Tabs[i].ExcludeFilter.AddRange(record.ExcludeFilter);
                    cargo.Tabs[i].IncludeToSort = record.IncludeToSort;
                    cargo.Tabs[i].IncludeMeleeWeapon = record.IncludeMeleeWeapon;
                    cargo.Tabs[i].IncludeRangeWeapon = record.IncludeRangeWeapon;
                }
            }

            // With initContent false only the tabs are configured; unlocked receipts and recycling
            // times are left as constructed.
            if (!initContent) return cargo;

            foreach (string itemId in Data.Global.StartReceipts)
            {
                cargo.UnlockedProductionItems.Add(itemId);
            }

            cargo.RecyclingInProgress = false;
            cargo.StartRecycling = spaceTime.Time;
            // Start and finish are both set to now with recycling off, so Update does nothing
            // until StartRecycle runs.
            cargo.FinishRecycling = spaceTime.Time;
            
            return cargo;
        }

        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(MagnumCargo magnumCargo, MagnumProgression magnumSpaceship, SpaceTime spaceTime)
        {
            // FinishRecycle clears RecyclingInProgress, so a finished batch is processed only
            // once.
            if (magnumCargo.RecyclingInProgress && magnumCargo.FinishRecycling <= spaceTime.Time)
            {
                FinishRecycle(magnumCargo, magnumSpaceship, spaceTime);
            }

            CheckTradeShuttleArrivedToCargo(magnumSpaceship);
        }

        public static void ReturnShuttleItems(MagnumProgression magnumSpaceship, MagnumCargo magnumCargo, RaidMetadata raidMetadata, SpaceTime spaceTime, Difficulty difficulty, bool removeQuestItems = true)
        {
            AutonomousCapsuleDepartment capsuleDepartment = magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
            if (capsuleDepartment != null)
            {
                List<BasePickupItem> items = capsuleDepartment.CapsuleStorage.Items;
                // AddCargo may take a merged item out of its current storage, which can shift this
                // list, so the loop runs backwards to keep the remaining indices valid.
                for (int i = items.Count - 1; i >= 0; --i)
                {
                    // When removeQuestItems is true, quest items are never added to cargo, and the
                    // RemoveAllItems below then drops them from the capsule along with everything
                    // else.
                    if (!removeQuestItems || !MissionSystem.IsQuestItem(raidMetadata, items[i].Id))
                    {
                        if (difficulty.Preset.EquipRepairAfterMission)
                        {
                            ItemInteractionSystem.RepairItemIfBreakable(items[i]);
                        }

                        items[i].ExaminedItem = false;
                        AddCargo(magnumCargo, spaceTime, items[i]);
                    }
                }

                capsuleDepartment.CapsuleStorage.RemoveAllItems();
            }

            ShuttleCargoDepartment shuttleCargoDepartment = magnumSpaceship.GetDepartment<ShuttleCargoDepartment>();
            if (shuttleCargoDepartment != null)
            {
                // Shuttle cargo follows the same rules as the capsule: optional repair, reset of
                // the examined flag, a merge or placement into cargo, then a full clear.
                List<BasePickupItem> items = shuttleCargoDepartment.ShuttleCargo.Items;
                for (int i = items.Count - 1; i >= 0; --i)
                {
                    if (!removeQuestItems || !MissionSystem.IsQuestItem(raidMetadata, items[i].Id))
                    {
                        if (difficulty.Preset.EquipRepairAfterMission)
                        {
                            ItemInteractionSystem.RepairItemIfBreakable(items[i]);
                        }

                        items[i].ExaminedItem = false;
                        AddCargo(magnumCargo, spaceTime, items[i]);
                    }
                }

                shuttleCargoDepartment.ShuttleCargo.RemoveAllItems();
            }
        }

        private static void CheckTradeShuttleArrivedToCargo(MagnumProgression magnumSpaceship)
        {
            TradeShuttleDepartment tradeShuttleDepartment = magnumSpaceship.GetDepartment<TradeShuttleDepartment>();
            tradeShuttleDepartment.CheckShuttleArrived();
        }

        public static void AddCargo(MagnumCargo magnumCargo, SpaceTime spaceTime, BasePickupItem item,
            ItemStorage specificStorage = null, bool splittedItem = false, bool tabFilter = false)
        {
            //by default always attach to first cargo
            ItemStorage storage = magnumCargo.ShipCargo[0];

            //but it can be adjusted for recycling or constructor etc
            if (specificStorage != null)
            {
                storage = specificStorage;
            }

            //when recycling it will be splitted by 0 tab if avialable
            if (storage == magnumCargo.RecyclingStorage && magnumCargo.RecyclingInProgress)
            {
                // While a batch is being recycled, anything aimed at the recycling storage goes to
                // the first cargo instead, so it does not join the batch FinishRecycle will take
                // apart.
                storage = magnumCargo.ShipCargo[0];
            }

            if (tabFilter)
            {
                // Tab filtering replaces both choices above. Its fallback is specificStorage or
                // the first cargo, so it can still return the recycling storage during recycling.
                storage = FilterCargo(magnumCargo, item, specificStorage == null ? magnumCargo.ShipCargo[0] : specificStorage);
            }

            //first try to merge if not exactitle sorted
            if(!splittedItem)
            {
                // The item merges into the first existing item that accepts it. After a merge it
                // is removed from whatever storage still holds it, and nothing else is done. A
                // split item skips merging and is placed as it is.
                foreach (BasePickupItem i in storage.Items)
                {
                    bool isMerged = false;
                    bool mergeAccept = ItemInteractionSystem.Merge(spaceTime, item, i, ref isMerged);
                    if (mergeAccept && isMerged)
                    {
                        item.Storage?.Remove(item, true);
                        return;
                    }
                }
            }

            //if not splitted or not merged - try to accept as is
            if (!storage.TryPutItem(item))
            {
                // When the item does not fit, the storage grows by one step of height and the item
                // is added through the reshuffling path.
                storage.ExpandHeight();
                storage.AddItemAndReshuffleOptional(item);
            }
        }

        /// <summary>
        /// Walks the storages in order and each one from its end, because Remove shifts later
        /// indices. Stacks at or below the remaining count are removed whole, and a larger stack is
        /// reduced. For example, removing 5 from stacks of 3 and 4 deletes the 3 and leaves 2. If
        /// too few exist, everything found is removed and the method returns quietly.
        /// </summary>
        public static void RemoveSpecificCargo(MagnumCargo magnumCargo, string itemId, short count)
        {
            foreach (ItemStorage itemStorage in magnumCargo.ShipCargo)
            {
                for (int i = itemStorage.Items.Count - 1; i >= 0; i--)
                {
                    if (itemStorage.Items[i].Id.Equals(itemId))
                    {
                        BasePickupItem item = itemStorage.Items[i];
                        if (item.StackCount <= count)
                        {
                            count -= item.StackCount;
                            itemStorage.Remove(itemStorage.Items[i], true);
                        }
                        else
                        {
                            item.StackCount -= count;
                            if (item.IsUsable)
                            {
                                item.Comp<UsableItemComponent>().ChangeStacksCapacity(count);
                            }

                            count = 0;
                        }

                        if (count <= 0)
                        {
                            return;
                        }
                    }
                }
            }
        }

        public static void StartRecycle(MagnumCargo magnumCargo, MagnumProgression magnumSpaceship, SpaceTime spaceTime)
        {
            // A second start while a batch is running is ignored, so the running finish time is
            // not pushed back.
            if (magnumCargo.RecyclingInProgress)
            {
                return;
            }

            // The ship stat is truncated to whole hours and added to the current time as the
            // finish time.
            int duration =(int) magnumSpaceship.StoreConstructorDisassemblySpeed;

            magnumCargo.RecyclingInProgress = true;
            magnumCargo.StartRecycling = spaceTime.Time;
            magnumCargo.FinishRecycling = spaceTime.Time.AddHours(duration);
        }

        public static void FinishRecycle(MagnumCargo magnumCargo, MagnumProgression magnumSpaceship, SpaceTime spaceTime)
        {
            List<BasePickupItem> resultItems = new List<BasePickupItem>();
            // compMax, when positive, multiplies each stack before it is taken apart.
            // compOnDisassembly multiplies the number of compensation resources.
            int compMax = (int) magnumSpaceship.StoreConstructorMoreComps;
            int compOnDisassembly = (int) magnumSpaceship.StoreConstructorCompOnDisassembly;
            int compensationItems = 0;
            // A small temporary storage collects whatever UnloadWeapon takes out of weapons in the
            // batch; the loop below drains it into resultItems.
            ItemStorage internalStorage = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
            // The batch is copied before the recycling storage is cleared further down.
            resultItems.AddRange(magnumCargo.RecyclingStorage.Items);
            foreach (BasePickupItem basePickupItem in resultItems)
            {
                if (basePickupItem.Is<WeaponRecord>())
                {
                    ItemInteractionSystem.UnloadWeapon(basePickupItem, null, internalStorage);
                }
            }

            while (!internalStorage.Empty)
            {
                BasePickupItem item = internalStorage.First;
                internalStorage.Remove(item, true);
                resultItems.Add(item);
            }

            // The flag has to be cleared before the results are added. Otherwise AddCargo would
            // redirect every result aimed at RecyclingStorage to the first cargo.
            magnumCargo.RecyclingInProgress = false;
            magnumCargo.RecyclingStorage.RemoveAllItems();

            UI.Staff.NotificationPanel.AddNotification(Localization.Get("notification.deconstruction_completed"));
            foreach (BasePickupItem item in resultItems)
            {
                if (!ItemInteractionSystem.CanDisassemble(item))
                {
                    AddCargo(magnumCargo, spaceTime, item, magnumCargo.RecyclingStorage);
                    continue;
                }

                // The original count is kept so compensation counts real units, not the multiplied
                // stack. For example, a stack of 2 with compMax 3 is taken apart as 6 and adds 2;
                // with compOnDisassembly 2 that becomes 4 random resources.
                short origCount = item.StackCount;
                if (compMax > 0)
                {
                    item.StackCount *= (short) compMax;
                }

                List<BasePickupItem> resultComponents;

                if (ItemInteractionSystem.Disassemble(item, null, out resultComponents))
                {
                    // Ammo still yields components but adds nothing to compensation.
                    if (item.Record<AmmoRecord>() == null)
                    {
                        compensationItems += origCount;
                    }

                    foreach (BasePickupItem component in resultComponents)
                    {
                        AddCargo(magnumCargo, spaceTime, component, magnumCargo.RecyclingStorage);
                    }
                }
                else
                {
                    AddCargo(magnumCargo, spaceTime, item, magnumCargo.RecyclingStorage);
                }
            }

            compensationItems *= compOnDisassembly;

            List<string> compIds = new List<string>();
            // Every item record whose trash part has the Resource subtype is a compensation
            // candidate.
            foreach (BasePickupItemRecord basePickupItemRecord in Data.Items.Records)
            {
                TrashRecord trash = (basePickupItemRecord as CompositeItemRecord).GetRecord<TrashRecord>();
                if (trash != null && trash.SubType == TrashSubtype.Resource)
                {
                    compIds.Add(basePickupItemRecord.Id);
                }
            }

            for (int i = 0; i < compensationItems; ++i)
            {
                // Each compensation item is one unit of a candidate picked uniformly; Random.Range
                // with ints excludes the upper bound, so every index is reachable.
                string compId = compIds[UnityEngine.Random.Range(0, compIds.Count)];
                BasePickupItem item = ItemFactory.Instance.CreateForInventory(compId, false);
                item.StackCount = 1;
                AddCargo(magnumCargo, spaceTime, item, magnumCargo.RecyclingStorage);
            }

            // The recycling storage is sorted and expanded once all results and compensation are
            // in.
            magnumCargo.RecyclingStorage.SortWithExpandByTypeAndName(spaceTime);
        }

        /// <summary>
        /// Checks ship cargo first, then every container of every mercenary, and stops at the first
        /// hit.
        /// </summary>
        public static bool IsPlayerHasItem(MagnumCargo magnumCargo, Mercenaries mercenaries, string itemId)
        {
            foreach (ItemStorage cargo in magnumCargo.ShipCargo)
            {
                if (cargo.ContainsItem(itemId))
                {
                    return true;
                }
            }

            foreach (Mercenary mercenary in mercenaries.Values)
            {
                foreach (ItemStorage itemStorage in mercenary.CreatureData.Inventory.AllContainers)
                {
                    if (itemStorage.ContainsItem(itemId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sums CountItems over the same ship cargo and mercenary containers that IsPlayerHasItem
        /// checks.
        /// </summary>
        public static int CountPlayerItems(MagnumCargo magnumCargo, Mercenaries mercenaries, string itemId)
        {
            int count = 0;
            foreach (ItemStorage cargo in magnumCargo.ShipCargo)
            {
                if (cargo.ContainsItem(itemId))
                {
                    count += cargo.CountItems(itemId);
                }
            }

            foreach (Mercenary mercenary in mercenaries.Values)
            {
                foreach (ItemStorage itemStorage in mercenary.CreatureData.Inventory.AllContainers)
                {
                    if (itemStorage.ContainsItem(itemId))
                    {
                        count += itemStorage.CountItems(itemId);
                    }
                }
            }

            return count;
        }

        public static void GenerateStartingItems(MagnumCargo cargo, SpaceTime spaceTime, Difficulty difficulty)
        {
            // The record is chosen by the StartingEquip preset value used as an index. Its points
            // are split evenly between equipment and consumables, and the split is used only when
            // starting equipment is randomized.
            StartingItemsRecord record = Data.StartingItems[(int) difficulty.Preset.StartingEquip];
            List<string> items = new List<string>(record.Items);
            float rewardEquipPoints = record.Points * 0.5f;
            float rewardConsumablePoints = record.Points * 0.5f;
            if (difficulty.Preset.RndStartingEquip)
            {
                // In random mode the record's fixed item list is thrown away and replaced by drop
                // results.
                items.Clear();
                List<ContentDropRecord> resultDrops = new List<ContentDropRecord>();
                DropManager.DropWithLimit(Data.FactionDrop.GetRawData("General_rewardEquipment")[10], resultDrops, ref rewardEquipPoints);
                foreach (ContentDropRecord drop in resultDrops)
                {
                    items.AddRange(drop.ContentIds);
                }

                DropManager.DropWithLimit(Data.FactionDrop.GetRawData("General_rewardConsumables")[10], resultDrops, ref rewardConsumablePoints);
                foreach (ContentDropRecord drop in resultDrops)
                {
                    items.AddRange(drop.ContentIds);
                }
            }

            foreach (string compositeItemRecord in items)
            {
                BasePickupItem item = ItemFactory.Instance.CreateForInventory(compositeItemRecord, false);
                // Starting items are sorted into tabs through FilterCargo, and each cargo storage
                // is then sorted and expanded.
                AddCargo(cargo, spaceTime, item, tabFilter: true);
            }

            foreach (ItemStorage cargoStorage in cargo.ShipCargo)
            {
                cargoStorage.SortWithExpandByTypeAndName(spaceTime);
            }
        }

        /// <summary>
        /// Scans the tabs from last to first and returns the storage of the first tab that has
        /// IncludeToSort and does not exclude the item's class. Tabs and ShipCargo are read with
        /// the same index. The default storage is returned when no tab takes the item.
        /// </summary>
        private static ItemStorage FilterCargo(MagnumCargo magnumCargo, BasePickupItem item, ItemStorage defaultStorage)
        {
            ItemClass itemClass = ItemClass.None;

            CompositeItemRecord itemRecord = (CompositeItemRecord) Data.Items.GetRecord(item.Id, true);
            WeaponRecord weaponRecord = itemRecord?.GetRecord<WeaponRecord>();
            AugmentationRecord augRecord = itemRecord?.GetRecord<AugmentationRecord>();

            if (itemRecord != null)
            {
                if (itemRecord.PrimaryRecord is ItemRecord itemComponentRecord)
                {
                    itemClass = itemComponentRecord.ItemClass;
                }
            }

            for (int i = magnumCargo.ShipCargo.Count - 1; i >= 0; --i)
            {
                if (magnumCargo.Tabs[i].IncludeToSort)
                {
                    //special filter for weapons
                    if (itemClass == ItemClass.Weapon && itemRecord != null)
                    {
                        // An augmented weapon takes its augmentation's class. Because itemClass is
                        // overwritten, later tabs in the scan judge the item by that class.
                        if (augRecord != null && weaponRecord != null)
                        {
                            //if augged weapon take type of aug
                            itemClass = augRecord.ItemClass;
                        }
                        else if (weaponRecord != null && (weaponRecord.IsMelee && !magnumCargo.Tabs[i].IncludeMeleeWeapon ||
                            !weaponRecord.IsMelee && !magnumCargo.Tabs[i].IncludeRangeWeapon))
                        {
                            // A plain weapon skips tabs that do not accept its melee or ranged
                            // kind. A Weapon class then bypasses ExcludeFilter on the tabs that
                            // remain.
                            continue;
                        }
                    }

                    if (itemClass == ItemClass.Weapon || !magnumCargo.Tabs[i].ExcludeFilter.Contains(itemClass))
                    {
                        return magnumCargo.ShipCargo[i];
                    }
                }
            }

            return defaultStorage;
        }
    }
}
