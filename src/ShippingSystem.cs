/*
 * Moves items between stations as timed shipments. TryToShipItems ranks candidate destinations by
 * how much they value the source's stock, then calls ShipToStation for same-faction stations first
 * and other factions second. ShipToStation splits stacks off the source storage into one Shipping,
 * stamps a delivery date from travel hours and increments the departure station's entry in
 * StationShippingCounts. Update later delivers each due shipping into the destination's storage
 * and decrements that same count, so the increment and decrement must stay paired for CanShipItems
 * to free slots. The two static lists are scratch buffers that are emptied at the start and end of
 * each call.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;

namespace MELLAFEN {
    public static class ShippingSystem {
        private static List<Station> _stationsCache = new List<Station>();
        private static List<BasePickupItem> _itemsCache = new List<BasePickupItem>();

        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "StationSystem.Update")]
        public static void Update(Stations stations, Factions factions, Shippings shippings, ItemsPrices itemsPrices, SpaceTime spaceTime) {
            DateTime time = spaceTime.Time;
            // Iterates backwards because delivered shipments are removed from the same list inside
            // the loop; removing at index i only shifts entries that were already visited.
            for (int i = shippings.Values.Count - 1; i >= 0; i--) {
                Shipping shipping = shippings.Values[i];
                if (shipping.DeliveryDate > time) {
                    continue;
                }

                Station station = stations.Get(shipping.DeliveryStationId);
                // A shipping whose destination no longer resolves is still removed and still
                // decrements the count, so its items are dropped rather than delivered.
                if (station != null) {
                    foreach (BasePickupItem item in shipping.Items) {
                        StationSystem.AddItemToStationStorage(spaceTime, factions, station, item);
                    }

                    StationSystem.RefreshConsumablesPrices(station, itemsPrices);
                }

                // Undoes the increment made in ShipToStation, which frees a slot for CanShipItems
                // on the departure station.
                shippings.StationShippingCounts[shipping.DepartureStationId]--;
                shippings.Values.Remove(shipping);
            }
        }

        /// <summary>
        /// Returns false for a station without a space object, true when it has no count entry yet,
        /// and otherwise true only while its in-flight count is below MaxShippingCountForStation.
        /// </summary>
        public static bool CanShipItems(Station station, Shippings shippings) {
            if (string.IsNullOrEmpty(station.SpaceObjectId)) {
                return false;
            }

            int num;
            if (!shippings.StationShippingCounts.TryGetValue(station.Id, out num)) {
                return true;
            }

            return num < Data.Global.MaxShippingCountForStation;
        }

        public static void TryToShipItems(Stations stations, TravelMetadata travelMetadata, Shippings shippings, ItemsPrices itemsPrices, SpaceTime time, FactionCachedData factionCachedData, Station sourceStation, SpaceObjects spaceObjects) {
            if (!CanShipItems(sourceStation, shippings)) {
                return;
            }

            ItemStorage internalStorage = sourceStation.InternalStorage;
            int num = Data.Global.StationStorageLimit;
            _stationsCache.Clear();
            foreach (Station station in stations.Values) {
                // Skips the source itself, stations without a space object, stations not trade
                // partners with the source's faction, and stations whose storage is already at or
                // over StationStorageLimit.
                if ((object)sourceStation == station || string.IsNullOrEmpty(station.SpaceObjectId) || !factionCachedData.IsTradePartners(sourceStation.OwnerFactionId, station.OwnerFactionId) || station.InternalStorage.CurrentCapacity >= num) {
                    continue;
                }

                // The rating sums the destination's ConsumableItems value for every entry in the
                // source storage, so two stacks of the same item count twice: entries A, A (0.5
                // each) and B (1.0) give 2.0.
                float num2 = 0f;
                using (List<BasePickupItem>.Enumerator enumerator2 = internalStorage.Items.GetEnumerator()) {
                    while (enumerator2.MoveNext()) {
                        BasePickupItem current2 = enumerator2.Current;
                        float value;
                        if (station.ConsumableItems.TryGetValue(current2.Id, out value)) {
                            num2 += value;
                        }
                    }
                }

                if (num2 != 0f) {
                    // The rating is written onto the station object itself and remains there after
                    // this call.
                    station.ConsumeItemsRating = num2;
                    bool flag = false;
                    // Keeps the list sorted by rating, highest first, by inserting before the
                    // first strictly smaller rating; [3, 1] plus 2 gives [3, 2, 1], and ties stay
                    // in arrival order.
                    for (int i = 0; i < _stationsCache.Count; i++) {
                        if (_stationsCache[i].ConsumeItemsRating < num2) {
                            _stationsCache.Insert(i, station);
                            flag = true;
                            break;
                        }
                    }

                    if (!flag) {
                        _stationsCache.Add(station);
                    }
                }
            }

            // Each ShipToStation call re-checks CanShipItems, so once the source reaches its
            // shipping limit the remaining, lower-ranked stations get nothing.
            foreach (Station stationsCache in _stationsCache) {
                if (stationsCache.OwnerFactionId == sourceStation.OwnerFactionId) {
                    ShipToStation(shippings, spaceObjects, itemsPrices, travelMetadata, time, sourceStation, stationsCache);
                }
            }

            foreach (Station stationsCache2 in _stationsCache) {
                if (stationsCache2.OwnerFactionId != sourceStation.OwnerFactionId) {
                    ShipToStation(shippings, spaceObjects, itemsPrices, travelMetadata, time, sourceStation, stationsCache2);
                }
            }

            _stationsCache.Clear();
        }

        public static void ShipToStation(Shippings shippings, SpaceObjects spaceObjects, ItemsPrices itemsPrices, TravelMetadata travelMetadata, SpaceTime spaceTime, Station sourceStation, Station destStation) {
            if (!CanShipItems(sourceStation, shippings)) {
                return;
            }

            ItemStorage internalStorage = sourceStation.InternalStorage;
            int num = Data.Global.StationShippingLeftNumber;
            int num2 = Data.Global.StationShippingMaxItemsCount;
            short num3 = (short)Data.Global.StationShippingMaxStack;
            float num4 = Data.Global.StationShippingMonthConsumeThreshold;
            Shipping shipping = null;
            _itemsCache.Clear();
            // Iterates a snapshot of the storage list; the loop only lowers stack counts on the
            // original items.
            _itemsCache.AddRange(internalStorage.Items);
            foreach (BasePickupItem item in _itemsCache) {
                // Only items the destination consumes and whose stack exceeds
                // StationShippingLeftNumber are eligible; that number of units always stays
                // behind.
                if (!destStation.ConsumableItems.ContainsKey(item.Id) || item.StackCount <= num) {
                    continue;
                }

                if (sourceStation.ConsumableItems.ContainsKey(item.Id)) {
                    int num5 = sourceStation.InternalStorage.CountItems(item.Id);
                    float value;
                    // When the source consumes the item too, it ships only if its stock reaches
                    // the monthly rate times the threshold; with a rate of 10 and a threshold of
                    // 2, fewer than 20 units ships nothing.
                    if (sourceStation.ItemConsumeRatePerMonth.TryGetValue(item.Id, out value) && (float)num5 < value * num4) {
                        continue;
                    }
                }

                // Ships the surplus above the kept amount, capped at StationShippingMaxStack:
                // stack 50, keep 10, cap 30 gives min(40, 30) = 30, leaving 20 at the source.
                short stackCount = (short)UnityEngine.Mathf.Min(item.StackCount - num, num3);
                item.StackCount -= stackCount;
                BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(item.Id);
                basePickupItem.StackCount = stackCount;
                if (shipping == null) {
                    shipping = new Shipping();
                }

                shipping.Items.Add(basePickupItem);
                // Stops once the shipment holds StationShippingMaxItemsCount separate item
                // entries.
                if (shipping.Items.Count == num2) {
                    break;
                }
            }

            // Prices are refreshed even when nothing was shipped.
            StationSystem.RefreshConsumablesPrices(sourceStation, itemsPrices);
            if (shipping != null) {
                shipping.DepartureStationId = sourceStation.Id;
                shipping.DeliveryStationId = destStation.Id;
                // Delivery time is the current game time plus the travel hours between the two
                // stations' space objects; Update delivers once the game clock reaches it.
                shipping.DeliveryDate = spaceTime.Time.AddHours(TravelSystem.GetTravelHoursBetweenPoints(travelMetadata, spaceObjects, sourceStation.SpaceObjectId, destStation.SpaceObjectId));
                shipping.StartTime = spaceTime.Time;
                shippings.Values.Add(shipping);
                // Ensures the key exists before incrementing it.
                shippings.StationShippingCounts.TryAdd(sourceStation.Id, 0);
                shippings.StationShippingCounts[sourceStation.Id]++;
            }

            _itemsCache.Clear();
        }
    }
}
