/*
 * Saved ship cargo state: a recycling flag with start and finish times, produce orders grouped
 * under int keys, unlocked production item ids, seven tabs, seven cargo storages and a separate
 * recycling storage.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class MagnumCargo : IWrapTypeOnSave
    {
        [Save] public bool RecyclingInProgress;
        [Save] public DateTime StartRecycling;
        [Save] public DateTime FinishRecycling;
        [Save] public Dictionary<int, List<ProduceOrder>> ItemProduceOrders = new Dictionary<int, List<ProduceOrder>>();
        [Save] public List<string> UnlockedProductionItems = new List<string>();
        [Save] public List<MagnumCargoTab> Tabs = new List<MagnumCargoTab>() {
            new MagnumCargoTab(),
            new MagnumCargoTab(),
            new MagnumCargoTab(),
            new MagnumCargoTab(),
            new MagnumCargoTab(),
            new MagnumCargoTab(),
            new MagnumCargoTab()
        };
        /// <summary>
        /// Seven storages, each built with the ShipCargo source and sizes 8 and 5, matching the
        /// seven entries in Tabs.
        /// </summary>
        [Save] public List<ItemStorage> ShipCargo = new List<ItemStorage>()
        {
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5),
            new ItemStorage(ItemStorageSource.ShipCargo, 8, 5)
        };
        /// <summary>
        /// Built with the same source and sizes as the cargo storages but kept outside the
        /// ShipCargo list.
        /// </summary>
        [Save] public ItemStorage RecyclingStorage = new ItemStorage(ItemStorageSource.ShipCargo, 8, 5);
    }
}
