/*
 * Places pickup items onto map cells and moves them between cells, keeping them in per-cell
 * ItemOnFloor containers that ItemsOnFloor hands out by position. SpawnItems walks the map
 * metadata and sends each entry through SpawnItem. The string overload of SpawnItem creates the
 * item through ItemFactory and passes it to the item overload. That overload does the pit check,
 * inserts the item, applies the optional hide delay and clears the examined flag. StackItemOnFloor
 * tops up matching partial stacks before storing any remainder, and Release kills every floor
 * entry and empties the collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class ItemOnFloorSystem
    {
        public static void SpawnItems(ItemsOnFloor itemsOnFloor, MapGrid mapGrid, MapMetadata mapMetadata)
        {
            foreach (IdAndPositionMetadata item in mapMetadata.Items)
            {
                // Metadata items are always created with true as the factory's second argument,
                // the same default the string overload uses.
                BasePickupItem itemToSpawn = ItemFactory.Instance.CreateForInventory(item.Id, true);
                SpawnItem(itemsOnFloor, mapGrid, itemToSpawn,
                    new CellPosition(item.Position.X, item.Position.Y));
            }
        }

        /// <summary>
        /// The created item is returned even when the item overload refuses to place it on a Deep
        /// cell, so callers cannot tell from the result alone whether it landed.
        /// </summary>
        public static BasePickupItem SpawnItem(ItemsOnFloor itemsOnFloor, MapGrid mapGrid, string itemId, CellPosition pos, float visualDelay = 0f, bool rndConditionAndCapacity = true)
        {
            BasePickupItem itemToSpawn = ItemFactory.Instance.CreateForInventory(itemId, rndConditionAndCapacity);
            SpawnItem(itemsOnFloor, mapGrid, itemToSpawn, pos, visualDelay);
            return itemToSpawn;
        }

        public static void SpawnItem(ItemsOnFloor itemsOnFloor, MapGrid mapGrid, BasePickupItem item, CellPosition pos, float visualDelay = 0f)
        {
            // The Deep check runs only when a grid is supplied, and GetCell is asked to stay
            // silent. A null grid or a null cell lets the item through to placement.
            if (mapGrid != null)
            {
                MapCell cell = mapGrid.GetCell(pos, silent: true);

                //you cant drop item into pit. its not short fall by design
                if (cell != null && cell.Type == MapCellType.Deep)
                {
                    // The item is not stored anywhere and no floor container is created for this
                    // position.
                    return;
                }
            }

            ItemOnFloor itemOnFloor = itemsOnFloor.GetOrCreate(pos);
            itemOnFloor.Storage.AddItemAndReshuffleOptional(item);

            if (visualDelay > 0f)
            {
                // The delay reaches HideForAWhile only when it is positive; zero or a negative
                // value leaves the floor entry shown right away.
                itemOnFloor.HideForAWhile(visualDelay);
            }

            // The cell is marked unexamined after every spawn, so a cell the player already looked
            // at counts as new again.
            IExaminedTracker examinedTracker = itemOnFloor.Storage;
            if (examinedTracker != null) examinedTracker.WasExamined = false;
        }

        public static void StackItemOnFloor(BasePickupItem item, ItemStorage itemOnFloor)
        {
            if (item.IsStackable)
            {
                foreach (BasePickupItem existsItem in itemOnFloor.Items)
                {
                    // Only stacks with the same id that still have room take units, and the loop
                    // keeps going through later matches. For example, an existing stack of 7 with
                    // MaxStack 10 and an incoming stack of 5 give diff = min(3, 5) = 3, leaving 10
                    // and 2.
                    if (existsItem.Id == item.Id && existsItem.StackCount < existsItem.MaxStack)
                    {
                        int diff = Mathf.Min(existsItem.MaxStack - existsItem.StackCount, item.StackCount);
                        existsItem.StackCount += (short)diff;
                        item.StackCount -= (short)diff;
                        if (item.StackCount <= 0)
                        {
                            // When every unit has been absorbed, the emptied incoming item is not
                            // added to the storage.
                            return;
                        }
                    }
                }
            }

            // A non-stackable item, or whatever is left of a stackable one, goes in as its own
            // entry.
            itemOnFloor.AddItemAndReshuffleOptional(item);
        }

        public static void Release(ItemsOnFloor itemsOnFloor)
        {
            for (int i = 0; i < itemsOnFloor.Values.Count; ++i)
            {
                // ItemFactory is checked on each pass. If it is null, the entries are not killed,
                // but the list is still cleared below.
                if (ItemFactory.Instance != null)
                    ItemFactory.Instance.KillItem(itemsOnFloor.Values[i]);
            }

            itemsOnFloor.Values.Clear();
        }

        public static void TakeItemFromFloor(ItemsOnFloor itemsOnFloor, CellPosition floorPos)
        {
            // floorPos is used only for this emptiness check; the inventory screen below is opened
            // without it.
            ItemOnFloor itemOnFloor = itemsOnFloor.Get(floorPos);
            if (itemOnFloor == null || itemOnFloor.Storage.Empty)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack, false);
                return;
            }

            UI.Chain<InventoryScreen>()
                .Show()
                .Invoke(v => v.ConfigureTabs())
                .SetBackOnBackgroundClick();
        }

        public static void MoveItemsToAnotherCell(ItemsOnFloor itemsOnFloor, CellPosition fromPos, CellPosition targetPos)
        {
            ItemOnFloor fromCellItems = itemsOnFloor.Get(fromPos);
            if (fromCellItems == null || fromCellItems.Storage.Empty)
            {
                return;
            }

            // The items are copied into a new list first, because RemoveAllItems empties the
            // storage whose Items the loop would otherwise read.
            List<BasePickupItem> items = new List<BasePickupItem>(fromCellItems.Storage.Items);
            fromCellItems.Storage.RemoveAllItems();

            ItemOnFloor targetCellItems = itemsOnFloor.GetOrCreate(targetPos);
            foreach (BasePickupItem item in items)
            {
                targetCellItems.Storage.AddItemAndReshuffleOptional(item);
            }

            // Visibility is recomputed across all floor items so the moved items follow the
            // visibility rules at their new cell.
            VisibilitySystem.UpdateItemsVisibility(itemsOnFloor);
        }
    }
}
