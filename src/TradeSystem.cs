/*
 * Prices and carries out trades between the player and a station owned by a faction, using that
 * faction's PlayerTradePoints as currency. An item's base price comes from the station's
 * ConsumableItems entry when it has one, otherwise from ItemsPrices. Reputation measured against
 * thresholds in Data.Global raises buy prices and lowers sell prices. Selling credits points for
 * accepted items, can spend points on random station stock, moves sold items into station storage
 * and handles the tutorial quest item exchange. Buying charges the total price and creates the
 * goods. Both end by refreshing consumable prices, and the faction whose id matches ProxyFactionId
 * has zero prices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class TradeSystem
    {
        /// <summary>
        /// Returns (threshold - reputation) / 100 as a fraction of the price; threshold 50 and
        /// reputation 20 give 0.3, a 30% markup, and reputation above the threshold gives a
        /// negative fraction, which is a discount.
        /// </summary>
        public static float GetExtraCharge(Faction faction)
        {
            var kfPlayerReputation = faction.PlayerReputation;
            var stCharge = (Data.Global.TradeBuyItemRepThreshold - kfPlayerReputation)/100f;
            
            return stCharge;
        }
        
        public static int GetItemBuyPrice(MagnumProgression magnumProgression, Faction faction, Station station, ItemsPrices itemsPrices, string itemId, bool calcExtracharge = true)
        {
            // Goods from the faction matching the proxy department's faction cost nothing.
            if (magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == faction.Id)
                return 0;
            
            var stPrice = station.ConsumableItems.ContainsKey(itemId) ? station.ConsumableItems[itemId] : itemsPrices.GetPrice(itemId);
            
            if (calcExtracharge)
            {
                var stCharge = GetExtraCharge(faction);
                // With a base price of 200 and a charge of 0.3, the price is 200 + 60 = 260.
                stPrice = stPrice + stPrice * stCharge;
            }
            
            return Mathf.RoundToInt(stPrice);
        }
        
        public static int GetItemSellPrice(MagnumProgression magnumProgression, Faction faction, Station station, ItemsPrices itemsPrices, string itemId, bool ignoreProxyRule = false)
        {
            // ignoreProxyRule lets callers price the proxy faction's goods normally instead of
            // returning 0.
            if (magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == faction.Id && !ignoreProxyRule) 
                return 0;
            
            var stPrice = station.ConsumableItems.ContainsKey(itemId) ? station.ConsumableItems[itemId] : itemsPrices.GetPrice(itemId);
            var kfPlayerReputation = faction.PlayerReputation;

            var settings = Data.Global;

            // With price 100, Mult1 0.5, Mult2 0.2, threshold 50 and reputation 30: 0.5 - 0.2 *
            // 0.2 = 0.46, so the sell price is 46; higher reputation raises the factor.
            var stSellPrice = stPrice * (settings.TradeSellItemMult1 - settings.TradeSellItemMult2 * ((settings.TradeSellItemRepThreshold - kfPlayerReputation) / 100f));
            
            return Mathf.RoundToInt(stSellPrice);
        }
        
        
        public static int GetBuyPrice(MagnumProgression magnumProgression, Factions factions, ItemsPrices itemsPrices, Station station, Dictionary<string, int> itemsToBuy)
        {
            var stTotalPrice = 0.0f;
            var faction = factions.Get(station.OwnerFactionId);

            foreach (var itemInfo in itemsToBuy)
            {
                // Each unit price is already rounded by GetItemBuyPrice before being multiplied by
                // the count, so the total is a sum of whole numbers.
                stTotalPrice += GetItemBuyPrice(magnumProgression, faction, station, itemsPrices, itemInfo.Key) * itemInfo.Value;
            }
            
            return Mathf.RoundToInt(stTotalPrice);
        }
        
        /// <summary>
        /// Quotes the whole Stash, skipping items the faction does not accept. BarterValue is
        /// applied once to the total, while SellItems applies it per stack, so the two results can
        /// differ by rounding.
        /// </summary>
        public static int GetSellPrice(MagnumProgression magnumProgression, Factions factions, ItemsPrices itemsPrices, Station station, Difficulty difficulty, bool ignoreProxyRule = false)
        {
            var stTotalPrice = 0.0f;
            var faction = factions.Get(station.OwnerFactionId);

            foreach (var pickupItem in station.Stash.Items)
            {
                if (!IsValidItem(faction, station, pickupItem.Id)) 
                    continue;
                
                var stPrice = GetItemSellPrice(magnumProgression, faction, station, itemsPrices, pickupItem.Id, ignoreProxyRule) * pickupItem.StackCount;
                stTotalPrice += stPrice;
            }
            
            return Mathf.RoundToInt(stTotalPrice * difficulty.Preset.BarterValue);
        }

        /// <summary>
        /// The strategy record is looked up before the early returns. An item is accepted if it is
        /// the tutorial quest item, a station consumable, or named by an SReceiveItem win condition
        /// of the faction's current strategy.
        /// </summary>
        public static bool IsValidItem(Faction faction, Station station, string itemId)
        {
            var strategy = Data.FactionStrategies.GetRecord(faction.CurrentStrategy);
            if (itemId.Equals(Data.Global.TutorialAncomQuestItemId))
                return true;
            
            if (station.ConsumableItems.ContainsKey(itemId))
                return true;
            
            foreach (var param in strategy.WinConditions)
            {
                if (param.Name == "SReceiveItem" && param.StrVal == itemId)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The step order matters: points are earned first, then the exchange spends them, and only
        /// after that do sold items enter station storage. This keeps the exchange from handing
        /// back items sold in the same call.
        /// </summary>
        public static void SellItems(MagnumProgression magnumProgression, Factions factions, ItemsPrices itemsPrices, Statistics statistics, Station station, List<BasePickupItem> result, ItemStorage inputStorage, Difficulty difficulty, bool exchangeItems, int bonusPoints, out bool exchangeQuestItem)
        {
            var faction = factions.Get(station.OwnerFactionId);
            
            exchangeQuestItem = false;
            // result is cleared here and again inside GetRandomItemsFromStation; whatever the
            // caller passed in is discarded.
            result.Clear();
            
            // Removal is deferred to a later loop so that inputStorage.Items is not modified while
            // it is being enumerated.
            var itemsToSell = new List<BasePickupItem>();
            
            foreach (var pickupItem in inputStorage.Items)
            {
                // The quest item earns no points; it is only marked for removal and triggers the
                // reward below.
                if (pickupItem.Id.Equals(Data.Global.TutorialAncomQuestItemId))
                {
                    exchangeQuestItem = true;
                    itemsToSell.Add(pickupItem);
                }
                else if (IsValidItem(faction, station, pickupItem.Id))
                {
                    // Sell price times stack count times BarterValue, rounded per stack, is
                    // credited to current points, to lifetime points and to TotalIncome.
                    var stPrice = Mathf.RoundToInt(GetItemSellPrice(magnumProgression, faction, station, itemsPrices, pickupItem.Id) * pickupItem.StackCount * difficulty.Preset.BarterValue);

                    faction.PlayerTradePoints += stPrice;
                    faction.AllTimeTradingPoints += stPrice;
                    statistics.IncreaseStatistic(StatisticType.TotalIncome, stPrice);
                
                    itemsToSell.Add(pickupItem);
                }
            }

            if (exchangeItems)
            {
                faction.PlayerTradePoints += bonusPoints;
                
                // bonusPoints are granted only when exchanging, and the remaining balance is
                // written back to the faction through the ref.
                GetRandomItemsFromStation(magnumProgression, faction, station, itemsPrices, result, ref faction.PlayerTradePoints);
            }

            foreach (var pickupItem in itemsToSell)
            {
                inputStorage.Remove(pickupItem);

                // dont sell and get quest item
                if (pickupItem.Id != Data.Global.TutorialAncomQuestItemId)
                {
                    // Sold items join station stock and count toward the faction strategy's
                    // received-item progress.
                    station.InternalStorage.AddItemAndReshuffleOptional(pickupItem);
                    faction.StratProgData.ReceiveItem(pickupItem);
                }
            }

            if (exchangeQuestItem)
            {
                // A pooled list is used and released below; the default tutorial rewards are
                // replaced by the first AnComDataRewards entry whose Id matches the faction.
                var items = CollectionPool<List<string>, string>.Get();
                items.AddRange(Data.Global.TutorialAncomRewardItems);

                foreach(var r in Data.AnComDataRewards)
                {
                    if (r.Id == faction.Id)
                    {
                        items.Clear();
                        items.AddRange(r.Items);
                        break;
                    }
                }

                foreach (var itemId in items)
                {
                    var item = ItemFactory.Instance.CreateForInventory(itemId);
                    // Reward items start out unexamined, like other items handed to the player.
                    item.ExaminedItem = false;
                    result.Add(item);
                }

                CollectionPool<List<string>, string>.Release(items);
            }
            
            // Runs after stock changes so consumable prices reflect the new storage contents.
            StationSystem.RefreshConsumablesPrices(station, itemsPrices);
        }
        
        /// <summary>
        /// The purchase is all or nothing: an empty request or too few points returns an empty list
        /// and changes nothing.
        /// </summary>
        public static List<BasePickupItem> BuyStationItems(MagnumProgression magnumProgression, Factions factions, ItemsPrices itemsPrices, Statistics statistics, Station station, Dictionary<string, int> itemsToBuy)
        {
            var result = new List<BasePickupItem>();
            
            if (itemsToBuy.Count == 0)
                return result;
            
            var faction = factions.Get(station.OwnerFactionId);
            var stPrice = GetBuyPrice(magnumProgression, factions, itemsPrices, station, itemsToBuy);

            if (faction.PlayerTradePoints < stPrice)
                return result;

            faction.PlayerTradePoints -= stPrice;
            faction.AllTimeTradingPoints += stPrice;
            // Spending is added to lifetime points and TotalIncome, just as selling is.
            statistics.IncreaseStatistic(StatisticType.TotalIncome, stPrice);
            
            foreach (var itemToBuy in itemsToBuy)
            {
                station.InternalStorage.RemoveSpecificItem(itemToBuy.Key, (short)itemToBuy.Value);
            }

            // Stock is removed and prices refreshed before the bought items are created.
            StationSystem.RefreshConsumablesPrices(station, itemsPrices);

            foreach (var itemToBuy in itemsToBuy)
            {
                ItemInteractionSystem.CreateItem(result, itemToBuy.Key, itemToBuy.Value);
            }

            foreach (var item in result)
            {
                item.ExaminedItem = false;
            }

            return result;
        }
        
        /// <summary>
        /// Returns the lowest buy price among non-consumable stock, or 0 when the station holds
        /// none.
        /// </summary>
        public static int GetMinItemPriceOnStation(MagnumProgression magnumProgression, ItemsPrices itemsPrices, Faction faction, Station station)
        {
            var minPrice = Int32.MaxValue;
            
            foreach (var otherItem in station.InternalStorage.Items)
            {
                if(station.ConsumableItems.ContainsKey(otherItem.Id))
                    continue;
                
                var priceOther = GetItemBuyPrice(magnumProgression, faction, station, itemsPrices, otherItem.Id);
                
                if (priceOther <= minPrice)
                {
                    minPrice = priceOther;
                }
            }

            if (minPrice != Int32.MaxValue)
                return minPrice;
            
            return 0;
        }


        /// <summary>
        /// Spends totalPoints greedily on random affordable stock until no remaining item fits the
        /// balance, then removes the chosen items from storage and creates them in result.
        /// </summary>
        private static void GetRandomItemsFromStation(MagnumProgression magnumProgression, Faction faction, Station station, ItemsPrices itemsPrices, List<BasePickupItem> result, ref int totalPoints)
        {
            var allItems = new Dictionary<string, int>();
            var allItemsPrices = new Dictionary<string, int>();
            
            result.Clear();
            
            // Generate items to buy
            foreach (var otherItem in station.InternalStorage.Items)
            {
                if (station.ConsumableItems.ContainsKey(otherItem.Id))
                    continue;
                
                // Stack counts are summed per id, so two stacks of 3 give 3 + 3 = 6 available
                // units.
                if (!allItems.TryAdd(otherItem.Id, otherItem.StackCount))
                {
                    allItems[otherItem.Id] += otherItem.StackCount;
                }

                if (!allItemsPrices.ContainsKey(otherItem.Id))
                {
                    // Each id is priced once, using the reputation markup, and that price is
                    // reused on every draw.
                    allItemsPrices[otherItem.Id] = GetItemBuyPrice(magnumProgression, faction, station, itemsPrices, otherItem.Id);
                }
            }
            
            var validItems = new List<string>();
            var itemsToBuy = new Dictionary<string, int>();
            
            do
            {
                // Collect valid items
                validItems.Clear();
                foreach (var itemInfo in allItems)
                {
                    // Only items whose unit price fits the remaining points can be drawn.
                    if (allItemsPrices[itemInfo.Key] <= totalPoints)
                    {
                        validItems.Add(itemInfo.Key);
                    }
                }
                
                // cant buy anything else
                if (validItems.Count == 0)
                {
                    break;
                }
                
                // Select random item
                var itemId = validItems.RandomElement();
                // Example: with 100 points, A at 40 with 1 unit and B at 70 with 2 units, drawing
                // B leaves 30 points; nothing else fits, so the result is one B and 30 points stay
                // on the faction.
                totalPoints -= allItemsPrices[itemId];

                if (!itemsToBuy.TryAdd(itemId, 1))
                {
                    itemsToBuy[itemId]++;
                }
                
                // Decrementing the available count and dropping it at zero keeps the draw from
                // taking more units than the station holds.
                var add = allItems[itemId];
                add--;
                if (add == 0)
                {
                    allItems.Remove(itemId);
                }
                else
                {
                    allItems[itemId] = add;
                }
                
            } while (validItems.Count > 0);
            
            // create result list object
            foreach (var itemInfo in itemsToBuy)
            {
                station.InternalStorage.RemoveSpecificItem(itemInfo.Key, (short)itemInfo.Value);
                ItemInteractionSystem.CreateItem(result, itemInfo.Key, itemInfo.Value);
            }

            // for consistency
            foreach (var item in result)
            {
                item.ExaminedItem = false;
            }
        }

    }
}
