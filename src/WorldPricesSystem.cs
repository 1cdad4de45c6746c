/*
 * Periodically recomputes a world price for each item as the average of the values stations list
 * for it among their consumable items, stores that price and keeps a rolling history of at most 16
 * entries. Items whose average exceeds their base record price scaled by a configured factor count
 * as overgrown. Each station that already lists an overgrown item gets bonus stock of it, and then
 * every station's prices are refreshed. The income and expense counters are zeroed at the same
 * time. Three static scratch collections are reused across calls and cleared before each use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class WorldPricesSystem
    {
        /// <summary>
        /// Runs in the Space loop group after ShippingSystem.Update, so prices are computed from
        /// station stock as shipping left it in that tick.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "ShippingSystem.Update")]
        public static void Update(Stations stations, Factions factions, ItemsPrices itemsPrices, SpaceTime spaceTime, SpaceTickTimers spaceTickTimers)
        {
            // UpdateWorldPrices holds the next due time. The update runs once spaceTime.Time
            // reaches it, including the exact moment of equality.
            if (spaceTickTimers.UpdateWorldPrices > spaceTime.Time) return;

            // The next due time is advanced from the previous due time, not from the current time.
            // If several intervals have passed, the timer stays behind and the update runs again
            // on the following calls until it catches up.
            spaceTickTimers.UpdateWorldPrices = spaceTickTimers.UpdateWorldPrices.AddMonths(Data.Global.WorldPriceUpdateIntervalMonths);

            // Zeroes the counters but keeps their keys.
            RefreshIncomeExpenseItemsCount(itemsPrices);

            _totalItemPricesCache.Clear();
            _itemCountsCache.Clear();

            // Sums each item's listed value over all stations and counts how many stations list
            // it, for the average below.
            foreach (var station in stations.Values)
            {
                foreach (var item in station.ConsumableItems)
                {
                    var itemId = item.Key;
                    var itemValue = item.Value;

                    if (_totalItemPricesCache.TryGetValue(itemId, out var totalValue))
                    {
                        _totalItemPricesCache[itemId] = totalValue + itemValue;
                    }
                    else
                    {
                        _totalItemPricesCache[itemId] = itemValue;
                    }

                    if (_itemCountsCache.TryGetValue(itemId, out var count))
                    {
                        _itemCountsCache[itemId] = count + 1;
                    }
                    else
                    {
                        _itemCountsCache[itemId] = 1;
                    }
                }
            }

            var itemsToOvergrowth = new List<string>();

            foreach (var kvp in _totalItemPricesCache)
            {
                var itemId = kvp.Key;
                // For example, stations listing an item at 10, 12 and 15 give a total of 37 and a
                // count of 3, so 12.33 rounds to 12. The count is at least 1 for every key,
                // because both caches are filled together.
                var averagePrice = Mathf.RoundToInt(kvp.Value/ _itemCountsCache[itemId]);

                // The record may be null. In that case the item is still priced but never marked
                // for overgrowth.
                var baseItemRecord = Data.Items.GetSimpleRecord<ItemRecord>(itemId, true);

                // The clamp runs before the overgrowth test and before storing, so both see a
                // value between 1 and MaxBarterPrice.
                averagePrice = Mathf.Clamp(averagePrice, 1, Data.Global.MaxBarterPrice);

                // For example, base price 10 with a factor of 1.5 gives a threshold of 15, so an
                // average of 16 marks the item and an average of exactly 15 does not.
                if (baseItemRecord != null && baseItemRecord.Price * Data.Global.WorldPriceOvergrowthPercent < averagePrice)
                {
                    itemsToOvergrowth.Add(itemId);
                }

                itemsPrices.Prices[itemId] = averagePrice;
                // The first price creates the list. Later prices are appended until there are 16,
                // after which the oldest entry is dropped so the list stays at 16.
                if (!itemsPrices.PricesHistory.TryGetValue(itemId, out var history))
                {
                    itemsPrices.PricesHistory[itemId] = new List<float> { averagePrice };
                }
                else if (history.Count < 16)
                {
                    history.Add(averagePrice);
                }
                else
                {
                    history.RemoveAt(0);
                    history.Add(averagePrice);
                }
            }

            // The configured count is cast to short, the type the station storage call takes.
            var bonusItems = (short)Data.Global.WorldPriceOvergrowthBonusItems;

            foreach (var station in stations.Values)
            {
                // Добавляем бонусные предметы
                foreach (var itemId in itemsToOvergrowth)
                {
                    // Only stations that already list the item as consumable receive the bonus.
                    if (station.ConsumableItems.ContainsKey(itemId))
                    {
                        // The same bonus count is added to each qualifying station.
                        StationSystem.AddItemToStationStorage(factions, station, itemId, bonusItems);
                    }
                }

                // Обновляем цены
                StationSystem.RefreshConsumablesPrices(station, itemsPrices);
            }
        }

        /// <summary>
        /// Copies the keys into _stringCache before writing, so neither dictionary is written to
        /// while its own key collection is being enumerated. The list is cleared afterwards so it
        /// holds no stale keys.
        /// </summary>
        private static void RefreshIncomeExpenseItemsCount(ItemsPrices itemsPrices)
        {
            _stringCache.Clear();
            _stringCache.AddRange(itemsPrices.IncomeItemsCount.Keys);
            foreach (var cachedString in _stringCache)
            {
                itemsPrices.IncomeItemsCount[cachedString] = 0;
            }
            _stringCache.Clear();
            _stringCache.AddRange(itemsPrices.ExpenseItemsCount.Keys);
            foreach (var cachedString in _stringCache)
            {
                itemsPrices.ExpenseItemsCount[cachedString] = 0;
            }
            _stringCache.Clear();
        }
        
        /// <summary>
        /// Scratch storage shared by all calls. The caches are cleared at the start of each use
        /// rather than reallocated.
        /// </summary>
        private static readonly List<string> _stringCache = new List<string>();
        private static readonly Dictionary<string, float> _totalItemPricesCache = new Dictionary<string, float>();
        private static readonly Dictionary<string, int> _itemCountsCache = new Dictionary<string, int>();
        
    }
}
