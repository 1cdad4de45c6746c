/*
 * Each space-loop tick, after SpaceTimeSystem.Update, collects items whose started expire timer
 * has passed from ship cargo, from the recycling storage while no recycling is running, and from
 * every mercenary's inventory storages and slots. Items are gathered first and changed afterwards,
 * so no storage is modified while it is being enumerated. Each expired item is removed, and if its
 * expire record names a converted item, a new item with the same stack count goes back into the
 * same storage. RefreshExpireTimer restarts a timer from the current game time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class ItemExpireSystem
    {
        /// <summary>
        /// Holds the expired items found during one Update; it is cleared at both the start and the
        /// end.
        /// </summary>
        private static List<BasePickupItem> _itemsCache = new List<BasePickupItem>();

        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(
            MagnumCargo magnumCargo,
            Mercenaries mercenaries,
            SpaceTime time
        )
        {
            _itemsCache.Clear();

            foreach (var ss in magnumCargo.ShipCargo)
            {
                ProcessExpireItemLogic(ss, time.Time);
            }
            
            if (!magnumCargo.RecyclingInProgress)
            {
                ProcessExpireItemLogic(magnumCargo.RecyclingStorage, time.Time);
            }

            foreach (var mercenary in mercenaries.Values)
            {
                foreach (var invStorage in mercenary.CreatureData.Inventory.Storages)
                {
                    ProcessExpireItemLogic(invStorage, time.Time);
                }

                foreach (var invStorage in mercenary.CreatureData.Inventory.Slots)
                {
                    ProcessExpireItemLogic(invStorage, time.Time);
                }
            }

            foreach (var item in _itemsCache)
            {
                // The storage is captured before removal, because the converted item must go back
                // into it.
                ItemStorage targetStorage = item.Storage;
                
                var expireRecord = Data.ItemExpire.GetRecord(item.Id);
                var originalSackCount = item.StackCount;
                item.Storage.Remove(item, true);
                if (!string.IsNullOrEmpty(expireRecord.ConvertedItemId))
                {
                    var convertedItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(expireRecord.ConvertedItemId);
                    // The converted item takes over the expired item's stack count.
                    convertedItem.StackCount = originalSackCount;
                    
                    // In ship cargo the converted item is first tried at cell zero; if that fails,
                    // the storage grows by one row before the item is added with an optional
                    // reshuffle.
                    if (targetStorage.Source == ItemStorageSource.ShipCargo)
                    {
                        if (!targetStorage.TryPutItem(convertedItem, CellPosition.Zero))
                        {
                            targetStorage.ExpandHeight(1);
                            targetStorage.AddItemAndReshuffleOptional(convertedItem);
                        }
                    }
                    else
                    {
                        targetStorage.AddItemAndReshuffleOptional(convertedItem);
                    }
                }
            }
            
            _itemsCache.Clear();
        }

        public static void RefreshExpireTimer(
            SpaceTime spaceTime, 
            BasePickupItem item
        )
        {
            var expire = item.Comp<ExpireComponent>();
            var rec = Data.ItemExpire.GetRecord(item.Id);
            if (expire != null && rec != null)
            {
                // Expiry becomes now plus ExpiresAfterHours, for example 24 hours after the
                // current game time. Nothing changes if the item has no ExpireComponent or no
                // expire record.
                expire.ExpireDate = spaceTime.Time.AddHours(rec.ExpiresAfterHours);
            }
        }
        
        private static void ProcessExpireItemLogic(ItemStorage storage, DateTime gameDate)
        {
            foreach (var insItem in storage.Items)
            {
                var expire = insItem.Comp<ExpireComponent>();
                // Only started timers count, and the strict comparison leaves an item expiring
                // exactly at the current time for a later tick.
                if (expire != null && expire.IsStarted && expire.ExpireDate < gameDate)
                {
                    _itemsCache.Add(insItem);
                }
            }
        }
    }
}
