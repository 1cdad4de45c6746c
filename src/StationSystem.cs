/*
 * Simulates the economy of space stations: it creates them with starting stock, runs their
 * population and item production on timers, prices what they buy, and tracks the power and tech
 * each one earns for its owner. Update is the per-tick entry point. For every station it rebuilds
 * consumables after an ownership change, then settles finished population and item orders into
 * storage. After that, on separate intervals, it rotates the extra purchase item, starts new
 * population and item production, and tries shipping. The consumable data is rebuilt in layers.
 * RefreshConsumableItems fills ConsumableItems and ItemConsumeRatePerMonth from the owner
 * faction's receipts. RefreshPopulationConsumables adds the inputs of the current population tier,
 * and RefreshConsumablesPrices turns stock against consume rate into prices. The static scratch
 * lists are shared by several methods, so a method must be done with a list before calling another
 * method that clears it.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public static class StationSystem
    {
        /// <summary>
        /// A stack only grows while the merged count stays at or below this. For example, adding 20
        /// to a stack of 14990 gives 15010, so that stack is skipped and the next same-id stack or
        /// a new stack is used.
        /// </summary>
        private const short MAX_STACK_HARD_LIMIT = (short)(15000);
        /// <summary>
        /// Shared scratch list of item ids. RefreshPopulationConsumables fills it and is finished
        /// with it before it calls RefreshConsumablesPrices, which clears and reuses it.
        /// </summary>
        private static List<string> _stringCache = new List<string>();
        /// <summary>
        /// Collects the stacks that RemoveItemFromStationStorage empties, so they can be removed
        /// after the storage enumeration ends.
        /// </summary>
        private static List<BasePickupItem> _itemsCache = new List<BasePickupItem>();
        /// <summary>
        /// Holds the owner faction's population receipts in reverse data order. Both
        /// ProducePopulation and RefreshPopulationConsumables rebuild it, so nothing that runs
        /// while it is being enumerated may trigger a population-consumables refresh.
        /// </summary>
        private static List<PopulationReceipt> _populationReceiptsCache = new List<PopulationReceipt>();
        /// <summary>
        /// Receives the random subset of stations chosen by StationsAddItemsTick.
        /// </summary>
        private static List<Station> _stationCache = new List<Station>();

        /// <summary>
        /// Builds one station per id in Data.Stations.Ids and seeds each with starting stock. When
        /// initContent is false it returns an empty Stations.
        /// </summary>
        public static Stations Create(StationFactory stationFactory, ItemsPrices itemsPrices, Factions factions, MagnumProgression magnumProgression, SpaceTime spaceTime, bool initContent)
        {
            var stations = new Stations();
            if (initContent == false)
            {
                return stations;
            }

            // Reused for every station. It is cleared before each station's consumable ids are
            // copied in.
            var itemsIdCache = new List<string>(20);
            foreach (var stationId in Data.Stations.Ids)
            {
                Station station = stationFactory.Create(stationId);
                // This must run before seeding: it fills ConsumableItems and picks
                // AdditionalPurchaseItemId, and both are read just below.
                RefreshConsumableItems(itemsPrices, magnumProgression, factions, station);
                stations.Values.Add(station);

                itemsIdCache.Clear();
                itemsIdCache.AddRange(station.ConsumableItems.Keys);
                // The rotating extra purchase item is left out of the pool, so starting stock only
                // comes from regular consumables.
                if (string.IsNullOrEmpty(station.AdditionalPurchaseItemId) == false)
                {
                    itemsIdCache.Remove(station.AdditionalPurchaseItemId);
                }

                // Guards against a station with no regular consumables, where there would be no
                // valid index to pick.
                if (itemsIdCache.Count > 0)
                {
                    // Each pick is independent, so the same item id can be drawn more than once
                    // and end up merged into one stack.
                    for (int i = 0; i < Data.Global.StationStartItemsCount; i++)
                    {
                        // The integer overload of Random.Range excludes its upper bound, so the
                        // index always falls in [0, Count).
                        int itemIndex = Random.Range(0, itemsIdCache.Count);
                        BasePickupItem item = ItemFactory.Instance.CreateForInventory(itemsIdCache[itemIndex], false);
                        AddItemToStationStorage(spaceTime, factions, station, item);
                    }
                }
            }

            return stations;
        }

        /// <summary>
        /// Ownership transfer. The order matters: power and tech are extracted while OwnerFactionId
        /// still names the previous owner, so that faction's deltas get the negative values. Only
        /// then is the owner switched.
        /// </summary>
        public static void CaptureStation(Stations stations, SpaceTime spaceTime, TravelMetadata travelMetadata, Factions factions, string stationId, string capturerFactionId)
        {
            var station = stations.Get(stationId, true);
            // Passing the station's whole GainedPower (and GainedTechLevel on the next line)
            // resets both to zero.
            ExtractPower(factions, station, station.GainedPower);
            ExtractTechExp(factions, station, station.GainedTechLevel);
            station.OwnerFactionId = capturerFactionId;
            // This flag makes the next Update rebuild consumables for the new owner's faction
            // type, instead of doing it here.
            station.OwnerChangedDirty = true;
            station.LastCapturedTime = spaceTime.Time;
            // If these settings are integers, the integer Random.Range excludes its upper bound,
            // so the + 1 allows the maximum hours to be rolled.
            station.ImmuneToAttackHours = UnityEngine.Random.Range(Data.Global.StationAttackTargetCooldownMinHours, Data.Global.StationAttackTargetCooldownMaxHours + 1);
            var capturerFaction = factions.Get(capturerFactionId, true);
            // An empty filter counts every capture. A set filter counts only captures in that one
            // space object.
            if (string.IsNullOrEmpty(capturerFaction.StratProgData.StationsCapturedSOFilter) || capturerFaction.StratProgData.StationsCapturedSOFilter == station.SpaceObjectId)
            {
                capturerFaction.StratProgData.StationsCaptured++;
            }

            // When the new owner's reputation with the player is below the threshold, everything
            // in the station's Stash is removed.
            if (capturerFaction.PlayerReputation < Data.Global.WipeRelationsReputationThreshold)
            {
                station.Stash.RemoveAllItems();
            }

            // The HUD is refreshed only when the player is docked at this station's space object
            // and not travelling.
            if (travelMetadata.CurrentSpaceObject.Equals(station.SpaceObjectId) && travelMetadata.IsInTravel == false)
            {
                UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
            }
        }

        /// <summary>
        /// Checks only item production orders, not population orders. ProduceItems uses it to skip
        /// receipts that already have an order running.
        /// </summary>
        public static bool IsProducingItem(Station station, string receiptId)
        {
            foreach (var order in station.ItemProduceOrders)
            {
                if (order.OrderId.Equals(receiptId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks run in a fixed priority: an active mission wins, then too-low reputation, then
        /// the post-capture lock, otherwise Peaceful.
        /// </summary>
        public static StationStatus GetStationStatus(Missions missions, Factions factions, SpaceTime time, Station station)
        {
            var stationFaction = factions.Get(station.OwnerFactionId, true);
            if (missions.Get(station.Id, false) != null)
            {
                return StationStatus.Mission;
            }

            if (stationFaction.PlayerReputation < Data.Global.TradeMinReputationToExchange)
            {
                return StationStatus.NoReputationToVisit;
            }

            DateTime lockTime = station.LastCapturedTime.AddHours(Data.Global.StationChangeOwnerCooldownHours);
            // The comparison is inclusive. With a 12-hour cooldown after a capture at 10:00, the
            // station still reports LockedAfterCapture at exactly 22:00.
            if (time.Time <= lockTime)
            {
                return StationStatus.LockedAfterCapture;
            }

            return StationStatus.Peaceful;
        }

        /// <summary>
        /// The attribute schedules this in the Space loop group after SpaceTimeSystem.Update.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(
            Stations stations, 
            Shippings shippings, 
            ItemsPrices itemsPrices, 
            MagnumProgression magnumProgression,
            SpaceTime spaceTime,
            TravelMetadata travelMetadata,
            PopulationDebugData populationDebugData,
            Factions factions,
            FactionCachedData factionCachedData,
            SpaceObjects spaceObjects,
            Difficulty difficulty)
        {
            // First phase: factions earn passive power. Factions that are disabled, have no
            // strategy, or whose strategy gives zero passive gain are skipped.
            foreach (var faction in factions.Values)
            {
                if (factions.IsEnabledFaction(faction) == false || string.IsNullOrEmpty(faction.CurrentStrategy))
                {
                    continue;
                }

                var strategy = Data.FactionStrategies.GetRecord(faction.CurrentStrategy, true);
                if (strategy.PassivePowerGain == 0)
                {
                    continue;
                }

                // Converts the strategy's interval from hours to seconds. The faction's
                // LastDefenseBonusGainTime is the timestamp ProcessInterval advances.
                float passivePowerInterval = strategy.PassivePowerGainIntervalHours * 3600f;
                CommonSystem.ProcessInterval(spaceTime.Time, passivePowerInterval, ref faction.StratProgData.LastDefenseBonusGainTime, () =>
                {
                    foreach (var station in stations.Values)
                    {
                        // Passive power goes to every station whose current owner is this faction.
                        if (station.OwnerFactionId.Equals(faction.Id))
                        {
                            GainPower(factions, station, strategy.PassivePowerGain);
                        }
                    }
                });
            }

            DateTime dateTime = spaceTime.Time;
            // Second phase: per-station simulation, all measured against the single dateTime read
            // above.
            foreach (var station in stations.Values)
            {
                // Set by CaptureStation. The flag is cleared before the rebuild, so the rebuild
                // runs once per capture.
                if (station.OwnerChangedDirty)
                {
                    station.OwnerChangedDirty = false;
                    RefreshConsumableItems(itemsPrices, magnumProgression, factions, station);
                }

                // Settles finished population orders. Each unit of order.Count adds its outputs to
                // storage and to IncomeItemsCount, boosts power and tech, and grows population.
                ItemProductionSystem.ProcessItemProductionOrders(
                    dateTime,
                    station.PopulationProduceOrders,
                    (order) =>
                    {
                        for (int i = 0; i < order.Count; i++)
                        {
                            var populationReceipt = Data.PopulationReceipts.GetById(order.OrderId);
                            BarterReceipt barterReceipt = Data.BarterReceipts.GetRecord(populationReceipt.BartherReceiptId, true);
                            foreach (var outputItem in barterReceipt.OutputItems)
                            {
                                string outputItemId = outputItem.ItemId;

                                for (int j = 0; j < outputItem.Count; j++)
                                {
                                    var item = ItemProductionSystem.ProduceItem(outputItemId);
                                    AddItemToStationStorage(spaceTime, factions, station, item);
                                }

                                // TryAdd seeds a missing key with 0 so the += below always finds
                                // an entry.
                                itemsPrices.IncomeItemsCount.TryAdd(outputItemId, 0);
                                itemsPrices.IncomeItemsCount[outputItemId] += outputItem.Count;
                            }

                            BoostStationPowerAndTechLevel(factions, station, barterReceipt, difficulty);
                            // The growth is a fraction of capacity. For example, SuccessPopAdd
                            // 0.05 with MaxPopulation 1000 adds 50.
                            int popAdd = (int)Math.Round(populationReceipt.SuccessPopAdd * station.Record.MaxPopulation);
                            // No refresh is requested here because ProducePopulation already built
                            // population consumables for this post-completion population when it
                            // started the order.
                            AddPopulation(populationDebugData, factions, spaceTime, itemsPrices, magnumProgression,
                                station,
                                popAdd,
                                PopulationChangeReason.SuccessPopAdd,
                                false);
                        }
                    });

                // Settles finished item orders the same way as population orders, but without any
                // population change.
                ItemProductionSystem.ProcessItemProductionOrders(
                    dateTime,
                    station.ItemProduceOrders,
                    (order) =>
                    {
                        for (int i = 0; i < order.Count; i++)
                        {
                            BarterReceipt barterReceipt = Data.BarterReceipts.GetRecord(order.OrderId, true);

                            foreach (var outputItem in barterReceipt.OutputItems)
                            {
                                string outputItemId = outputItem.ItemId;

                                for (int j = 0; j < outputItem.Count; j++)
                                {
                                    var item = ItemProductionSystem.ProduceItem(outputItemId);
                                    AddItemToStationStorage(spaceTime, factions, station, item);
                                }

                                itemsPrices.IncomeItemsCount.TryAdd(outputItemId, 0);
                                itemsPrices.IncomeItemsCount[outputItemId] += outputItem.Count;
                            }

                            BoostStationPowerAndTechLevel(factions, station, barterReceipt, difficulty);
                        }

                        // Runs once per finished order, after all its units are stored, so prices
                        // reflect the new stock.
                        RefreshConsumablesPrices(station, itemsPrices);
                    });

                // The interval for rotating the extra purchase item, converted from hours to
                // seconds.
                int randomItemReplaceIntervalSeconds = Data.Global.StationReplacingRandomItemIntervalHours * 3600;
                CommonSystem.ProcessInterval(dateTime, randomItemReplaceIntervalSeconds, ref station.LastReplaceRandomItemTickTime, () =>
                {
                    AddRandomItemForPurchase(station, itemsPrices);
                });

                // produceTime is a local copy passed by ref, so whatever ProcessInterval writes to
                // it never touches the global setting.
                float produceTimeInSeconds = Data.Global.StationProduceTimeInHours * 3600;
                float produceTime = produceTimeInSeconds;
                CommonSystem.ProcessInterval(dateTime, ref produceTime, ref station.LastPopulationProduceTime, () =>
                {
                    ProducePopulation(populationDebugData, factions, itemsPrices, magnumProgression, spaceTime, station);
                });

                // Item production runs on the same period as population production but with its
                // own copy and its own timestamp, LastProduceTickTime.
                float produceTimeTick = produceTimeInSeconds;
                // This multiplier shrinks as the station fills. For example, with
                // StationProducePopulationMult 1.5 and 400 of 1000 population it is 1.5 - 0.4 =
                // 1.1. The float cast avoids integer division. It is computed before the callback,
                // from the population at this point.
                float produceTimeMult = Data.Global.StationProducePopulationMult - (float)station.Population / station.Record.MaxPopulation;
                CommonSystem.ProcessInterval(dateTime, ref produceTimeTick, ref station.LastProduceTickTime, () =>
                {
                    ProduceItems(populationDebugData, factions, itemsPrices, magnumProgression, spaceTime, station, produceTimeMult);
                });


                // The station's own ShippingInterval is passed by ref. The callback rolls a new
                // interval before each shipping attempt.
                CommonSystem.ProcessInterval(dateTime, ref station.ShippingInterval, ref station.LastShippingTickTime, () =>
                {
                    station.RandomizeShippingInterval();
                    ShippingSystem.TryToShipItems(stations, travelMetadata, shippings, itemsPrices, spaceTime, factionCachedData, station, spaceObjects);
                });
            }
        }

        /// <summary>
        /// The attribute schedules this in the Space loop group before FactionSystem.FactionsTick.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.Before, "FactionSystem.FactionsTick")]
        public static void StationsAddItemsTick(
            SpaceTime spaceTime, 
            Factions factions, 
            Stations stations,
            SpaceTickTimers spaceTickTimers)
        {

            // The method returns early only after a first run has happened. After that it runs
            // only on a Monday when at least TimerWeeks × 7 days have passed since the last run.
            // For example, with 2 weeks, a Monday 14 or more days later runs it, while a Monday 7
            // days later does not.
            if (((spaceTime.Time - spaceTickTimers.LastAddedItemsToStations).TotalDays < Data.Global.StationAddFactionItemsTimerWeeks * 7 
                || spaceTime.Time.DayOfWeek != DayOfWeek.Monday) 
                && spaceTickTimers.WasStationsItemsAdded)
            {
                return;
            }

            spaceTickTimers.WasStationsItemsAdded = true;
            spaceTickTimers.LastAddedItemsToStations = spaceTime.Time;
            // The int cast truncates. For example, 10 stations at a 0.25 share gives 2 stations,
            // and 3 stations at 0.25 gives 0.
            int itemsDivider = (int)(stations.Values.Count * Data.Global.StationAddFactionItemsStationsPercent);
            _stationCache.Clear();
            stations.Values.GetRandomUniqueItems(itemsDivider, _stationCache);
            foreach (var station in _stationCache)
            {
                ItemDropSystem.AddNewItemsAtStation(factions, station, spaceTime);
            }
        }

        /// <summary>
        /// Removes up to count units of an item, walking the stacks in storage order. It decrements
        /// the first stack larger than what is still owed and deletes every stack it drains. If the
        /// stock is short, all matching stacks are removed.
        /// </summary>
        public static void RemoveItemFromStationStorage(Station station, string itemId, short count)
        {
            if (station.InternalStorage.ContainsItem(itemId) == false)
            {
                return;
            }

            // Drained stacks are collected here and removed after the loop, because removing from
            // Items while enumerating it would break the enumeration.
            _itemsCache.Clear();
            foreach (var item in station.InternalStorage.Items)
            {
                if (item.Id != itemId)
                {
                    continue;
                }


                // For example, with stacks of 5 and 8 and a count of 7: the 5-stack is drained (2
                // still owed) and the 8-stack drops to 6. A stack exactly equal to what is owed
                // goes to the else branch and is deleted.
                if (item.StackCount > count)
                {
                    item.StackCount -= count;
                    break;
                }
                else
                {
                    count -= item.StackCount;
                    _itemsCache.Add(item);
                }
            }

            foreach (var item in _itemsCache)
            {
                station.InternalStorage.Remove(item);
            }

            _itemsCache.Clear();
        }

        /// <summary>
        /// Adds count units by id. It merges into the first same-id stack that stays within
        /// MAX_STACK_HARD_LIMIT, otherwise it creates a new stack.
        /// </summary>
        public static void AddItemToStationStorage(
            Factions factions, 
            Station station,
            string itemId,
            short count)
        {
            var storage = station.InternalStorage;
            var stationFaction = factions.Get(station.OwnerFactionId, true);
            foreach (var item in storage.Items)
            {
                if (item.Id != itemId || item.StackCount + count > MAX_STACK_HARD_LIMIT)
                {
                    continue;
                }

                // The merged units are credited to the station owner's strategic progress.
                stationFaction.StratProgData.ReceiveItem(itemId, count);
                item.StackCount += count;
                return;
            }

            var sceneItem = ItemFactory.Instance.CreateForInventory(itemId, false);
            sceneItem.StackCount = count;

            // When the grid has no free spot, storage gains one row and the new stack is placed
            // with a reshuffle.
            if (storage.TryPutItem(sceneItem) == false)
            {
                storage.ExpandHeight(1);
                storage.AddItemAndReshuffleOptional(sceneItem);
                stationFaction.StratProgData.ReceiveItem(sceneItem);
            }
        }

        /// <summary>
        /// Stores an existing item instance. It is either merged into a same-id stack within the
        /// limit or placed as its own stack.
        /// </summary>
        public static void AddItemToStationStorage(SpaceTime spaceTime, Factions factions, Station station, BasePickupItem item)
        {
            var storage = station.InternalStorage;
            var stationFaction = factions.Get(station.OwnerFactionId, true);
            foreach (var storageItem in storage.Items)
            {
                if (storageItem.Id != item.Id || storageItem.StackCount + item.StackCount > MAX_STACK_HARD_LIMIT)
                {
                    continue;
                }

                stationFaction.StratProgData.ReceiveItem(item.Id, item.StackCount);
                storageItem.StackCount += item.StackCount;
                // The stack's expiry is updated to account for the incoming units.
                storageItem.UpdateExpireAtRestack(spaceTime, item);
                // The incoming instance is emptied and detached from any storage it came from. It
                // may have none, hence the null check.
                item.StackCount = 0;
                item.Storage?.Remove(item);
                return;
            }

            // The same fallback as the id overload: if there is no free spot, storage grows by one
            // row and the item is placed with a reshuffle.
            if (storage.TryPutItem(item) == false)
            {
                storage.ExpandHeight(1);
                storage.AddItemAndReshuffleOptional(item);
                stationFaction.StratProgData.ReceiveItem(item);
            }
        }

        /// <summary>
        /// Rebuilds from scratch the station's receipts and buy list for its owner's faction type.
        /// It then rotates the extra purchase item and adds population consumables on top.
        /// </summary>
        public static void RefreshConsumableItems(ItemsPrices itemsPrices, MagnumProgression magnumProgression, Factions factions, Station station)
        {
            var stationBarterRecord = Data.StationBarter.GetRecord(station.Id, true);
            var faction = factions.Get(station.OwnerFactionId, true);
            float produceSpeedMult = 1f;
            // The proxy company's speed applies only to stations owned by its proxy faction. It
            // shortens the produce time used for consume rates.
            if (magnumProgression.HasProxyCompanyDepartment 
                && magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == station.OwnerFactionId)
            {
                produceSpeedMult = magnumProgression.ProxyCompanyProduceSpeed;
            }

            station.ConsumableItems.Clear();
            station.AdditionalConsumableItems.Clear();
            station.ItemConsumeRatePerMonth.Clear();
            station.CurrentReceipts.Clear();
            // Faction types not listed leave CurrentReceipts and AdditionalConsumableItems empty,
            // so such a station has no regular consumables.
            switch (faction.FactionType)
            {
                case FactionType.Corp:
                    station.CurrentReceipts.AddRange(stationBarterRecord.CorpProduceItems);
                    station.AdditionalConsumableItems.AddRange(stationBarterRecord.CorpAdditionalConsumeItems);
                    break;
                case FactionType.CivilRes:
                    station.CurrentReceipts.AddRange(stationBarterRecord.CivResProduceItems);
                    station.AdditionalConsumableItems.AddRange(stationBarterRecord.CivResAdditionalConsumeItems);
                    break;
                case FactionType.Tezctlan:
                case FactionType.Xiomara:
                case FactionType.Shedu:
                    station.CurrentReceipts.AddRange(stationBarterRecord.QuasiProduceItems);
                    station.AdditionalConsumableItems.AddRange(stationBarterRecord.QuasiAdditionalConsumeItems);
                    break;
                case FactionType.Pirates:
                    station.CurrentReceipts.AddRange(stationBarterRecord.PiratesProduceItems);
                    station.AdditionalConsumableItems.AddRange(stationBarterRecord.PiratesAdditionalConsumeItems);
                    break;
                
            }

            foreach (var receipt in station.CurrentReceipts)
            {
                var barterReceipt = Data.BarterReceipts.GetRecord(receipt, true);
                foreach (var itemQnt in barterReceipt.InputItems)
                {
                    string itemId = itemQnt.ItemId;
                    // A new consumable starts at the base price. RefreshConsumablesPrices reprices
                    // it later.
                    if (station.ConsumableItems.ContainsKey(itemId) == false)
                    {
                        station.ConsumableItems.Add(itemId, itemsPrices.GetPrice(itemId));
                    }

                    float produceTimeInHours = barterReceipt.ProduceTimeInHours / produceSpeedMult;
                    // The monthly rate is runs per 720 hours (30 days of 24 hours). For example, a
                    // 12-hour receipt with speed 1.5 takes 8 hours, giving 720 / 8 = 90 per month.
                    // The rate counts production runs and does not scale with the input quantity.
                    float consumeRatePerMonth = Mathf.Round(1 / produceTimeInHours * 720f);
                    if (station.ItemConsumeRatePerMonth.TryGetValue(itemId, out var current))
                    {
                        // An item that feeds several receipts has their rates summed.
                        consumeRatePerMonth += current;
                    }

                    station.ItemConsumeRatePerMonth[itemId] = consumeRatePerMonth;
                }
            }

            // The rotation runs after the dictionaries are rebuilt, because the Clear above also
            // removed the previous extra item.
            AddRandomItemForPurchase(station, itemsPrices);
            RefreshPopulationConsumables(factions, magnumProgression, station, itemsPrices, station.Population);
        }

        /// <summary>
        /// Reprices each consumable from its stock relative to its monthly consume rate, using the
        /// multiplier bands from Data.Global.
        /// </summary>
        public static void RefreshConsumablesPrices(Station station, ItemsPrices itemsPrices)
        {
            _stringCache.Clear();
            // The loop iterates over a copy of the keys, so writing values into ConsumableItems
            // does not change the collection being enumerated.
            _stringCache.AddRange(station.ConsumableItems.Keys);
            foreach (var itemId in _stringCache)
            {
                // The rotating extra item has no consume rate. It keeps the price set when it was
                // added.
                if (itemId == station.AdditionalPurchaseItemId)
                {
                    continue;
                }

                int stockCount = station.InternalStorage.CountItems(itemId);
                float itemPrice = itemsPrices.GetPrice(itemId);
                // This is a plain indexer, so every other key must have a rate. Both refresh
                // methods add a rate alongside each input item they add.
                float consumeRate = station.ItemConsumeRatePerMonth[itemId];

                // The bands are stock below rate, [rate, 2×rate), [2×rate, 4×rate), [4×rate,
                // 6×rate) and 6×rate or more. For example, with a rate of 90 and 200 in stock, 180
                // ≤ 200 < 360 selects the medium multiplier. The result is rounded up.
                if (stockCount < consumeRate)
                {
                    station.ConsumableItems[itemId] = Mathf.CeilToInt(itemPrice * Data.Global.PriceMultipliersNoStock);
                }
                else if (stockCount >= consumeRate && stockCount < 2 * consumeRate)
                {
                    station.ConsumableItems[itemId] = Mathf.CeilToInt(itemPrice * Data.Global.PriceMultipliersLowStock);
                }
                else if (stockCount >= 2 * consumeRate && stockCount < 4 * consumeRate)
                {
                    station.ConsumableItems[itemId] = Mathf.CeilToInt(itemPrice * Data.Global.PriceMultipliersMeidumStock);
                }
                else if (stockCount >= 4 * consumeRate && stockCount < 6 * consumeRate)
                {
                    station.ConsumableItems[itemId] = Mathf.CeilToInt(itemPrice * Data.Global.PriceMultipliersHighStock);
                }
                else if (stockCount >= 6 * consumeRate)
                {
                    station.ConsumableItems[itemId] = Mathf.CeilToInt(itemPrice * Data.Global.PriceMultipliersExcessStock);
                }

                station.ConsumableItems.TryGetValue(itemId, out var value);
                // A floor of 1, so a zero or negative multiplier never produces a free or negative
                // price.
                if (value <= 0)
                {
                    station.ConsumableItems[itemId] = 1;
                }
            }
        }
        
        /// <summary>
        /// Starts one population production order, but only when none is running. Completion is
        /// handled in Update.
        /// </summary>
        public static void ProducePopulation(
            PopulationDebugData populationDebugData,
            Factions factions, 
            ItemsPrices itemsPrices, 
            MagnumProgression magnumProgression,
            SpaceTime spaceTime,
            Station station)
        {
            if (station.PopulationProduceOrders.Count > 0)
            {
                return;
            }

            var ownerFaction = factions.Get(station.OwnerFactionId, true);
            var proxyCorp = magnumProgression.GetDepartment<ProxyCorpDepartment>();
            _populationReceiptsCache.Clear();
            // Inserting at index 0 reverses the data order, so receipts are tried from the last
            // defined to the first.
            foreach (var populationReceipt in Data.PopulationReceipts)
            {
                if (populationReceipt.FactionType != ownerFaction.FactionType)
                {
                    continue;
                }

                _populationReceiptsCache.Insert(0, populationReceipt);
            }

            float popPercent = (float)station.Population / station.Record.MaxPopulation;
            PopulationReceipt populationReceipt2 = null;
            bool stationIsProducing = false;
            // The first receipt whose population threshold is met and whose inputs are in stock is
            // chosen. populationReceipt2 ends up as the last receipt examined, so if none succeeds
            // it is the first receipt in data order.
            foreach (var receipt in _populationReceiptsCache)
            {
                populationReceipt2 = receipt;
                if (popPercent < receipt.MinPopulationPercent)
                {
                    continue;
                }

                var barterReceipt = Data.BarterReceipts.GetRecord(receipt.BartherReceiptId, true);
                int availableCount = ItemProductionSystem.GetAvailableToProduceCount(station.InternalStorage, barterReceipt.InputItems);
                if (availableCount == 0)
                {
                    // Each eligible receipt that lacks inputs costs population as a fraction of
                    // capacity. For example, 0.02 × 1000 gives 20. The refresh is disabled because
                    // it would rebuild _populationReceiptsCache while this loop enumerates it.
                    int popLoss = (int)Math.Round(receipt.FailPopStepLoss * station.Record.MaxPopulation);
                    AddPopulation(populationDebugData, factions, spaceTime, itemsPrices, magnumProgression,
                        station, -popLoss, PopulationChangeReason.FailPopStepLoss, false);
                    continue;
                }

                stationIsProducing = true;
                break;
            }

            float produceTimeMult = 1f;
            // When no receipt could actually run, the order still starts, but with
            // StationProductionTimeRatio as its time multiplier.
            if (stationIsProducing == false)
            {
                produceTimeMult = Data.Global.StationProductionTimeRatio;
            }

            if (proxyCorp.ProxyFactionId == station.OwnerFactionId)
            {
                produceTimeMult /= magnumProgression.ProxyCompanyProduceSpeed;
            }

            var inputReceipt = Data.BarterReceipts.GetRecord(populationReceipt2.BartherReceiptId, true);
            // Inputs are removed even in that fallback case. RemoveItemFromStationStorage takes
            // whatever stock exists.
            foreach (var inputItem in inputReceipt.InputItems)
            {
                RemoveItemFromStationStorage(station, inputItem.ItemId, (short)inputItem.Count);
                // TryAdd inserts the count for a first expense. Otherwise the existing total is
                // increased.
                if (itemsPrices.ExpenseItemsCount.TryAdd(inputItem.ItemId, (int)inputItem.Count) == false)
                {
                    itemsPrices.ExpenseItemsCount[inputItem.ItemId] += inputItem.Count;
                }
            }

            ItemProductionSystem.StartStationPopulationProduction(spaceTime, station, populationReceipt2, produceTimeMult);

            // Consumables are built for the population expected after this order succeeds. That
            // matches the SuccessPopAdd that Update applies on completion.
            int newPopulation = station.Population + (int)Math.Round(populationReceipt2.SuccessPopAdd * station.Record.MaxPopulation);
            RefreshPopulationConsumables(factions, magnumProgression, station, itemsPrices, newPopulation);
        }

        /// <summary>
        /// Starts an order for every current receipt that is not already running one. Receipts
        /// short on inputs or population still start, but with a penalised time multiplier.
        /// </summary>
        public static void ProduceItems(
            PopulationDebugData populationDebugData, 
            Factions factions,
            ItemsPrices itemsPrices, 
            MagnumProgression magnumProgression,
            SpaceTime spaceTime, 
            Station station,
            float produceTimeMult)
        {
            bool refreshPopCons = false;
            var proxyCorp = magnumProgression.GetDepartment<ProxyCorpDepartment>();
            foreach (var receipt in station.CurrentReceipts)
            {
                if (IsProducingItem(station, receipt))
                {
                    continue;
                }

                var barterReceipt = Data.BarterReceipts.GetRecord(receipt, true);
                float timeMult = produceTimeMult;
                int availableCount = ItemProductionSystem.GetAvailableToProduceCount(station.InternalStorage, barterReceipt.InputItems);
                if (availableCount == 0 || station.Population < barterReceipt.InputPopulation)
                {
                    // For example, with a base multiplier of 1.1 and a StationProductionTimeRatio
                    // of 2, a short receipt runs with 2.2 before any proxy adjustment.
                    timeMult *= Data.Global.StationProductionTimeRatio;
                }

                if (proxyCorp.ProxyFactionId == station.OwnerFactionId)
                {
                    timeMult /= magnumProgression.ProxyCompanyProduceSpeed;
                }

                // InputPopulation is consumed from the station, and the result is clamped in
                // AddPopulation.
                if (barterReceipt.InputPopulation != 0)
                {
                    // The refresh is deferred through refreshPopCons, so population consumables
                    // are rebuilt once after the loop rather than once per receipt.
                    AddPopulation(populationDebugData, factions, spaceTime, itemsPrices, magnumProgression, 
                        station, -barterReceipt.InputPopulation, 
                        PopulationChangeReason.BarterReceiptInputPop, 
                        false);
                    refreshPopCons = true;
                }

                foreach (var inputItem in barterReceipt.InputItems)
                {
                    RemoveItemFromStationStorage(station, inputItem.ItemId, (short)inputItem.Count);
                    if (itemsPrices.ExpenseItemsCount.TryAdd(inputItem.ItemId, (int)inputItem.Count) == false)
                    {
                        itemsPrices.ExpenseItemsCount[inputItem.ItemId] += inputItem.Count;
                    }
                }

                ItemProductionSystem.StartStationItemProduction(spaceTime, station, barterReceipt, timeMult);
            }

            // Both branches end in a price refresh, because RefreshPopulationConsumables calls
            // RefreshConsumablesPrices itself.
            if (refreshPopCons)
            {
                RefreshPopulationConsumables(factions, magnumProgression, station, itemsPrices, station.Population);
            }
            else
            {
                RefreshConsumablesPrices(station, itemsPrices);
            }
        }

        /// <summary>
        /// Scales the station's per-run gains by the receipt's output factors. The results are
        /// credited to the current owner.
        /// </summary>
        public static void BoostStationPowerAndTechLevel(
            Factions factions,
            Station station, 
            BarterReceipt barterReceipt,
            Difficulty difficulty)
        {
            int powerGain = GetStationPowerGain(station, difficulty) * barterReceipt.OutputPowerGain;
            float techLevelGain = GetStationTechGain(station, difficulty) * barterReceipt.OutputTechLevelGain;

            GainPower(factions, station, powerGain);
            GainTechExp(factions, station, techLevelGain);
        }

        public static int GetStationPowerGain(Station station, Difficulty difficulty)
        {
            // The Max comes before rounding, so the gain is never below 1. For example, 0.5 × 0.5
            // = 0.25 becomes 1, and 3 × 0.4 = 1.2 rounds to 1.
            return Mathf.RoundToInt(Mathf.Max(1, station.Record.PowerGain * difficulty.Preset.FactionGrowthSpeed));
        }

        public static float GetStationTechGain(Station station, Difficulty difficulty)
        {
            // This rounds to a whole number even though it returns float, and it can be 0. For
            // example, 3 × 0.1 = 0.3 becomes 0.
            return Mathf.RoundToInt(station.Record.TechLevelGain * difficulty.Preset.FactionGrowthSpeed);
        }

        /// <summary>
        /// Replaces the population-tier consumables. It keeps entries that receipts or the
        /// extra-item candidates still need, adds the inputs of the tier matching
        /// currentPopulation, and then reprices.
        /// </summary>
        private static void RefreshPopulationConsumables(
            Factions factions,
            MagnumProgression magnumProgression,
            Station station, 
            ItemsPrices itemsPrices, 
            float currentPopulation)
        {
            _stringCache.Clear();
            float produceSpeedMult = 1f;
            if (magnumProgression.HasProxyCompanyDepartment 
                && magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == station.OwnerFactionId)
            {
                produceSpeedMult = magnumProgression.ProxyCompanyProduceSpeed;
            }

            // Collects every regular receipt input first, so that removing old population items
            // below can spare those shared items.
            foreach (var receipt in station.CurrentReceipts)
            {
                var inputItems = Data.BarterReceipts.GetRecord(receipt, true).InputItems;
                foreach (var item in inputItems)
                {
                    if (_stringCache.Contains(item.ItemId) == false)
                    {
                        _stringCache.Add(item.ItemId);
                    }
                }
            }

            foreach (var itemId in station.PopulationConsumableItems)
            {
                if (_stringCache.Contains(itemId) == false && station.AdditionalConsumableItems.Contains(itemId) == false)
                {
                    station.ConsumableItems.Remove(itemId);
                    station.ItemConsumeRatePerMonth.Remove(itemId);
                }
            }

            // Population items are recorded again below, so the next call knows which entries this
            // method added.
            station.PopulationConsumableItems.Clear();
            var faction = factions.Get(station.OwnerFactionId, true);
            _populationReceiptsCache.Clear();
            foreach (var populationReceipt in Data.PopulationReceipts)
            {
                if (populationReceipt.FactionType != faction.FactionType)
                {
                    continue;
                }

                _populationReceiptsCache.Insert(0, populationReceipt);
            }

            float popPercent = currentPopulation / station.Record.MaxPopulation;
            PopulationReceipt receipt2 = null;
            // Unlike ProducePopulation, the tier is chosen by population threshold alone, without
            // checking stock. The order is the same reversed order, taking the first whose
            // MinPopulationPercent is met.
            foreach (var populationReceipt in _populationReceiptsCache)
            {
                if (popPercent < populationReceipt.MinPopulationPercent)
                {
                    continue;
                }

                receipt2 = populationReceipt;
                break;
            }

            // If no tier qualifies, the station gets no population consumables, but prices are
            // still refreshed.
            if (receipt2 != null)
            {
                BarterReceipt barterReceipt = Data.BarterReceipts.GetRecord(receipt2.BartherReceiptId, true);
                // This uses the same monthly formula as the regular receipts. For example, a
                // 24-hour receipt at speed 1 gives 720 / 24 = 30.
                float consumeRatePerMonth = Mathf.Round(1 / (barterReceipt.ProduceTimeInHours / produceSpeedMult) * 720f);
                foreach (var itemQnt in barterReceipt.InputItems)
                {
                    station.PopulationConsumableItems.Add(itemQnt.ItemId);
                    if (station.ConsumableItems.ContainsKey(itemQnt.ItemId) == false)
                    {
                        station.ConsumableItems.Add(itemQnt.ItemId, itemsPrices.GetPrice(itemQnt.ItemId));
                    }

                    // The rate is added onto any rate already stored for the item.
                    float itemConsumeRate = consumeRatePerMonth;
                    if (station.ItemConsumeRatePerMonth.TryGetValue(itemQnt.ItemId, out var current)) 
                    {
                        itemConsumeRate += current;
                    }

                    station.ItemConsumeRatePerMonth[itemQnt.ItemId] = itemConsumeRate;
                }
            }

            RefreshConsumablesPrices(station, itemsPrices);
        }

        /// <summary>
        /// Replaces the rotating extra purchase item with a random pick from
        /// AdditionalConsumableItems. With no candidates, nothing changes.
        /// </summary>
        private static void AddRandomItemForPurchase(Station station, ItemsPrices itemsPrices)
        {
            if (station.AdditionalConsumableItems.Count == 0)
            {
                return;
            }

            // The previous pick's entry is removed before the new pick, so only one rotating item
            // is listed at a time.
            if (string.IsNullOrEmpty(station.AdditionalPurchaseItemId) == false 
                && station.ConsumableItems.ContainsKey(station.AdditionalPurchaseItemId))
            {
                station.ConsumableItems.Remove(station.AdditionalPurchaseItemId);
            }

            // The pick is uniform and can repeat the previous item.
            int randomIndex = Random.Range(0, station.AdditionalConsumableItems.Count);
            string additionalSellItem = station.AdditionalConsumableItems[randomIndex];
            station.AdditionalPurchaseItemId = additionalSellItem;
            // If the pick is already listed, its existing entry and price are kept.
            if (station.ConsumableItems.ContainsKey(additionalSellItem) == false)
            {
                station.ConsumableItems.Add(additionalSellItem, itemsPrices.GetPrice(additionalSellItem));
            }
        }

        /// <summary>
        /// Adds to the station's total and records the same delta on the station and on its current
        /// owner faction.
        /// </summary>
        public static void GainTechExp(Factions factions, Station station, float value)
        {
            station.GainedTechLevel += value;
            station.TechExpIncomeDelta.Add(value);
            var faction = factions.Get(station.OwnerFactionId, true);
            faction.TechExpDelta.Add(value);
        }

        public static void ExtractTechExp(Factions factions, Station station, float value)
        {
            // Extraction is capped at what the station has gained. For example, with 5 gained and
            // 8 requested, 5 is extracted and the total drops to 0.
            float extractedValue = Mathf.Min(station.GainedTechLevel, value);
            station.GainedTechLevel -= extractedValue;
            station.TechExpIncomeDelta.Add(-extractedValue);
            var faction = factions.Get(station.OwnerFactionId, true);
            faction.TechExpDelta.Add(-extractedValue);
        }

        /// <summary>
        /// The same bookkeeping as GainTechExp, for integer power.
        /// </summary>
        public static void GainPower(Factions factions, Station station, int power)
        {
            station.GainedPower += power;
            station.PowerIncomeDelta.Add(power);
            var faction = factions.Get(station.OwnerFactionId, true);
            faction.PowerDelta.Add(power);
        }

        public static void ExtractPower(Factions factions, Station station, int power)
        {
            // The same cap as ExtractTechExp. The negative delta goes to whichever faction owns
            // the station at call time.
            int extractedPower = Mathf.Min(station.GainedPower, power);
            station.GainedPower -= extractedPower;
            station.PowerIncomeDelta.Add(-extractedPower);
            var faction = factions.Get(station.OwnerFactionId, true);
            faction.PowerDelta.Add(-extractedPower);
        }

        /// <summary>
        /// Applies a population change clamped to [0, MaxPopulation] and records the actual change
        /// for tracked stations. It rebuilds population consumables unless the caller asks it not
        /// to.
        /// </summary>
        public static void AddPopulation(PopulationDebugData populationDebugData, 
            Factions factions, 
            SpaceTime spaceTime,
            ItemsPrices itemsPrices, 
            MagnumProgression magnumProgression, 
            Station station, 
            int population, 
            PopulationChangeReason reason = PopulationChangeReason.None, 
            bool refreshPopConsumables = true)
        {
            int prevPop = station.Population;
            station.Population = Mathf.Clamp(station.Population + population, 0, station.Record.MaxPopulation);
            // This is the change after clamping. For example, at 990 of 1000, adding 50 records a
            // delta of 10.
            int popDelta = station.Population - prevPop;
            if (populationDebugData.TrackedStations.ContainsKey(station.Id))
            {
                populationDebugData.TrackedStations[station.Id].Add(new PopulationDebugData.PopChangedEntry()
                {
                    GameTime = spaceTime.Time,
                    Before = prevPop,
                    PopulationDelta = popDelta,
                    Reason = reason
                });
            }

            // Callers that are enumerating _populationReceiptsCache, or that batch their own
            // refresh, pass false here.
            if (refreshPopConsumables)
            {
                RefreshPopulationConsumables(factions, magnumProgression, station, itemsPrices, station.Population);
            }
        }

        /// <summary>
        /// Forwards to the id overload.
        /// </summary>
        public static void DeleteStation(Stations stations, Missions missions, FactionCachedData factionCachedData, TravelMetadata travelMetadata, Station station)
        {
            DeleteStation(stations, missions, factionCachedData, travelMetadata, station.Id);
        }

        /// <summary>
        /// A station id that is not found is ignored. Otherwise the station's mission is removed,
        /// its id is remembered as deleted, and it is dropped from the list.
        /// </summary>
        public static void DeleteStation(Stations stations, Missions missions, FactionCachedData factionCachedData, TravelMetadata travelMetadata, string stationId)
        {
            Station station = stations.Get(stationId, false);
            if (station == null)
            {
                return;
            }

            MissionSystem.RemoveMission(missions, stationId);
            stations.DeletedStationsIds.Add(station.Id);
            stations.Values.Remove(station);
            // Neighbour data is recomputed because the station list just changed.
            CacheSystem.CacheStationNeighbours(factionCachedData, stations);
            var spaceHudScreen = UI.Get<SpaceHudScreen>();
            if (spaceHudScreen != null)
            {
                // The HUD is redrawn only when the bramfatura or stations window is open.
                if (spaceHudScreen.SpaceBramfaturaWindow.gameObject.activeSelf ||
                    spaceHudScreen.SpaceStationsWindow.gameObject.activeSelf)
                {
                    spaceHudScreen.RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
                }
            }
        }

        /// <summary>
        /// Does a linear search of DeletedStationsIds using ordinal string equality.
        /// </summary>
        public static bool IsStationDeleted(Stations stations, string stationId)
        {
            foreach (var id in stations.DeletedStationsIds)
            {
                if (id == stationId)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
