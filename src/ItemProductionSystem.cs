/*
 * Runs timed production orders: per-line item production on the Magnum ship, and one-unit barter
 * and population orders on stations. Magnum orders sit in magnumCargo.ItemProduceOrders keyed by
 * line index, and only the head of each line is checked for completion. When the head finishes in
 * Update, or an order is cancelled, the start times of the waiting orders are reset to the current
 * time. Starting an order takes its ingredients out of cargo and records them on the order so that
 * a cancel can refund them through ProduceItem. Station orders are finished by
 * ProcessItemProductionOrders, and GetAvailableToProduceCount computes how many recipe runs the
 * given storages can pay for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class ItemProductionSystem
    {
        public static void StartMagnumItemProduction(MagnumCargo magnumCargo, MagnumProjects projects,
            MagnumProgression magnumSpaceship, SpaceTime time, Difficulty difficulty, ItemProduceReceipt receipt, int count, int lineIndex)
        {
            MagnumProject project = projects.GetWithModifications(receipt.OutputItem);
            float timeBonus = magnumSpaceship.ProdlineProduceSpeedBonus;

            // The cast applies to the Max result, so each unit takes at least one whole hour, and
            // that value is then multiplied by count. For example, 10 hours plus a bonus of -2,
            // with MagnumCraftingTime 2, gives max(8 × 0.5, 1) = 4; with count 3 the duration is
            // 12.
            int duration = (int) Mathf.Max((receipt.ProduceTimeInHours + timeBonus) *
                                           (1f / difficulty.Preset.MagnumCraftingTime), 1f) * count;

            // A line's list is created the first time an order is queued on that index.
            if (!magnumCargo.ItemProduceOrders.ContainsKey(lineIndex))
            {
                magnumCargo.ItemProduceOrders[lineIndex] = new List<ProduceOrder>();
            }

            // The order id is the modified project's custom record id when a project exists,
            // otherwise the receipt's output item. Update later produces items from this id.
            ProduceOrder newOrder = new ProduceOrder
            {
                OrderId = project != null ? project.CustomRecord.Id : receipt.OutputItem,
                Count = count,
                DurationInHours = duration,
                StartTime = time.Time
            };

            // RequiredItems holds one id per unit for a single run, not multiplied by count.
            // Needing 2 X with count 3 stores X, X; cargo loses 6 X below, and a cancel refunds 2
            // × 3 = 6.
            foreach (ItemQuantity requiredItem in receipt.RequiredItems)
            {
                for (int i = 0; i < requiredItem.Count; i++)
                {
                    newOrder.RequiredItems.Add(requiredItem.ItemId);
                }
            }

            magnumCargo.ItemProduceOrders[lineIndex].Add(newOrder);

            foreach (ItemQuantity requiredItem in receipt.RequiredItems)
            {
                // Cargo is debited by count times the per-unit quantity, cast to short, through
                // RemoveSpecificCargo across all ShipCargo storages.
                MagnumCargoSystem.RemoveSpecificCargo(magnumCargo, requiredItem.ItemId,
                    (short) (count * requiredItem.Count));
            }
        }

        public static void StartStationItemProduction(SpaceTime time, Station station, BarterReceipt barterReceipt, float produceTimeMult = 1f)
        {
            // Station durations are the receipt hours scaled by produceTimeMult and rounded to
            // whole hours; every station order is for a single unit.
            int duration = Mathf.RoundToInt(barterReceipt.ProduceTimeInHours * produceTimeMult);
            station.ItemProduceOrders.Add(new ProduceOrder
            {
                OrderId = barterReceipt.Id,
                Count = 1,
                StartTime = time.Time,
                DurationInHours = duration
            });
        }

        public static void StartStationPopulationProduction(SpaceTime time, Station station, PopulationReceipt populationReceipt, float produceTimeMult = 1f)
        {
            int duration = Mathf.RoundToInt(populationReceipt.ProduceTimeInHours * produceTimeMult);
            station.PopulationProduceOrders.Add(new ProduceOrder
            {
                OrderId = populationReceipt.Id,
                Count = 1,
                StartTime = time.Time,
                DurationInHours = duration
            });
        }

        public static void CancelProduction(MagnumCargo magnumCargo, SpaceTime spaceTime, int lineIndex)
        {
            // This overload cancels the line's head order. A missing line or an empty list makes
            // it do nothing.
            if (!magnumCargo.ItemProduceOrders.TryGetValue(lineIndex, out List<ProduceOrder> orders)) return;
            if (orders.Count == 0) return;
            ProduceOrder orderToRemove = orders[0];
            CancelProduction(magnumCargo, spaceTime, lineIndex, orderToRemove);
        }

        public static void CancelProduction(MagnumCargo magnumCargo, SpaceTime spaceTime, int lineIndex,
            ProduceOrder orderToRemove)
        {
            if (!magnumCargo.ItemProduceOrders.TryGetValue(lineIndex, out List<ProduceOrder> orders)) return;
            if (orders.Count == 0) return;

            // This has to be read before Remove. If the running head is cancelled, the new head
            // restarts from now; otherwise index 0 is still the running head and keeps its start
            // time, and only the orders behind it are reset.
            bool recalculateFirst = orders[0] == orderToRemove;
            orders.Remove(orderToRemove);

            for (int i = 0; i < orders.Count; i++)
            {
                if (recalculateFirst || i != 0)
                {
                    orders[i].StartTime = spaceTime.Time;
                }
            }

            // The refund creates fresh items through ProduceItem, one per stored id per unit of
            // Count, so refunded items come back as single, unexamined, unloaded items rather than
            // as the originals.
            foreach (string requiredItem in orderToRemove.RequiredItems)
            {
                for (int i = 0; i < orderToRemove.Count; i++)
                {
                    BasePickupItem producedItem = ProduceItem(requiredItem);
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, producedItem);
                }
            }
        }

        /// <summary>
        /// The attribute schedules this after SpaceTimeSystem.Update in the Space loop. At most one
        /// order per line can complete in each call.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(MagnumCargo magnumCargo, SpaceTime spaceTime)
        {
            foreach (KeyValuePair<int, List<ProduceOrder>> order in magnumCargo.ItemProduceOrders)
            {
                if (order.Value.Count == 0) continue;
                ProduceOrder topOrder = order.Value[0];
                // An order is done once StartTime plus DurationInHours is at or before the current
                // time.
                if (topOrder.StartTime.AddHours(topOrder.DurationInHours) <= spaceTime.Time)
                {
                    int countProduced = topOrder.Count;
                    for (int i = 0; i < topOrder.Count; i++)
                    {
                        BasePickupItem producedItem = ProduceItem(topOrder.OrderId);
                        MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, producedItem);
                    }

                    UI.Staff.NotificationPanel.AddItemProducedNotify(topOrder.OrderId, countProduced);

                    order.Value.RemoveAt(0);

                    // After the head is removed, every remaining order restarts at the current
                    // tick. The next head's clock therefore begins when completion was detected,
                    // not at the exact finish time.
                    foreach (ProduceOrder produceOrder in order.Value)
                    {
                        produceOrder.StartTime = spaceTime.Time;
                    }
                }
            }
        }

        public static void ProcessItemProductionOrders(DateTime gameTime, List<ProduceOrder> produceOrders, Action<ProduceOrder> orderProducedAction)
        {
            // Every order's timer runs at the same time here, unlike the head-only Magnum queue.
            // Walking backwards keeps RemoveAt from skipping entries, and the callback runs before
            // the order is removed.
            for (int i = produceOrders.Count - 1; i >= 0; i--)
            {
                ProduceOrder topOrder = produceOrders[i];
                if (topOrder.StartTime.AddHours(topOrder.DurationInHours) <= gameTime)
                {
                    orderProducedAction(topOrder);
                    produceOrders.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates the item with false as the factory's second argument and forces it to a single
        /// unexamined unit. Weapons that need ammo come out empty, and a launcher's loaded grenades
        /// are cleared.
        /// </summary>
        public static BasePickupItem ProduceItem(string itemId)
        {
            BasePickupItem producedItem = ItemFactory.Instance.CreateForInventory(itemId, false);
            producedItem.StackCount = 1;
            producedItem.ExaminedItem = false;
            if (producedItem.Is<WeaponRecord>())
            {
                WeaponComponent wc = producedItem.Comp<WeaponComponent>();
                if (wc.RequireAmmo)
                {
                    wc.CurrentAmmo = 0;
                }

                LauncherComponent lc = producedItem.Comp<LauncherComponent>();
                if (lc != null)
                {
                    lc.LoadedGrenadesIds.Clear();
                }
            }

            return producedItem;
        }

        /// <summary>
        /// These scratch collections are shared by every call. Both GetAvailableToProduceCount
        /// overloads clear them before and after use, so only one computation can use them at a
        /// time.
        /// </summary>
        private static List<ItemStorage> _storageCache = new List<ItemStorage>();
        private static Dictionary<string, int> _itemsCache = new Dictionary<string, int>();

        public static int GetAvailableToProduceCount(ItemStorage itemStorage, List<ItemQuantity> requiredItems)
        {
            _storageCache.Clear();
            _storageCache.Add(itemStorage);
            int count = GetAvailableToProduceCount(_storageCache, requiredItems);
            _storageCache.Clear();
            return count;
        }

        /// <summary>
        /// Duplicate requirement ids are summed first, and the result is the smallest whole number
        /// of runs any ingredient allows. For example, requirements A×2, B×1, A×1 become A:3 and
        /// B:1; with 7 A and 4 B across the storages the result is min(floor(7/3), 4) = 2. An empty
        /// requirement list returns int.MaxValue.
        /// </summary>
        public static int GetAvailableToProduceCount<T>(List<T> storages, List<ItemQuantity> requiredItems) where T : ItemStorage
        {
            _itemsCache.Clear();
            int count = int.MaxValue;

            foreach (ItemQuantity reqItem in requiredItems)
            {
                if (!_itemsCache.ContainsKey(reqItem.ItemId))
                {
                    _itemsCache.Add(reqItem.ItemId, reqItem.Count);
                }
                else
                {
                    _itemsCache[reqItem.ItemId] += reqItem.Count;
                }
            }

            foreach (KeyValuePair<string, int> pair in _itemsCache)
            {
                int itemsCount = 0;
                foreach (T storage in storages)
                {
                    itemsCount += storage.CountItems(pair.Key);
                }

                count = Mathf.Min(count, Mathf.FloorToInt(itemsCount / (float) pair.Value));
            }

            _itemsCache.Clear();
            return count;
        }
    }
}
