/*
 * Grid inventory of Width x Height cells, where each item takes one cell or two horizontally
 * adjacent cells. Items is the saved list of contents. _positions is an unsaved row-major cell
 * map, rebuilt from each item's InventoryPos in OnAfterLoad; TryPutItem (through RegisterItem) and
 * Remove keep the two in step. Capacity and validity checks gate placement, and work modes limit a
 * storage to one item, one-cell items, two-cell items or vest items. Reshuffle, ResizeAndReshuffle
 * and SortWithExpandByTypeAndName clear the grid and place the items again. Events report
 * additions, removals, swaps and stack count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;
using MELLAFEN;

namespace MELLAFEN
{
    [Serializable]
    public class ItemStorage : IExaminedTracker, IAfterLoad
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<BasePickupItem> OnItemAdded = a => { };
        public event Action<BasePickupItem> OnItemRemoved = a => { };
        public event Action<BasePickupItem, BasePickupItem> OnItemSwitched = (a, b) => { };
        public event Action OnItemStackCountChanged = () => { };

        [Save] public ItemStorageSource Source { get; set; }
        [Save] public ItemStorageWorkMode WorkMode { get; private set; }
        [Save] public int Height { get; private set; }
        [Save] public int Width { get; private set; }
        /// <summary>
        /// Row-major cell map where index = y * Width + x, and a two-cell item appears in both of
        /// its cells. It is not saved, so OnAfterLoad rebuilds it.
        /// </summary>
        private BasePickupItem[] _positions;
        [Save] public List<BasePickupItem> Items { get; private set; } = new List<BasePickupItem>();
        [Save] public bool WasExamined { get; set; }
        [Save] public WrappedType ValidItemType { get; private set; }

        public BasePickupItem First
        {
            get
            {
                if (Items.Count > 0)
                    return Items[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Counts cells, not items: a 4x2 grid holds 8 one-cell items or 4 two-cell items.
        /// </summary>
        public int MaxCapacity => Width * Height;
        public bool Empty => Items.Count == 0;
        [Save] public bool IsBlocked { get; set; } = false;
        public bool IgnoreExamination => Source == ItemStorageSource.ShipCargo;
        /// <summary>
        /// Free cells by size. For example, 8 cells holding one two-cell item and three one-cell
        /// items leave 8 - 5 = 3.
        /// </summary>
        public int EmptySlotsCount => MaxCapacity - CurrentCapacity;

        /// <summary>
        /// Used for deserialization. _positions stays null until OnAfterLoad builds it.
        /// </summary>
        public ItemStorage()
        {
        }

        /// <summary>
        /// A null validItem leaves the wrapped type null, and IsValidItem then skips the type
        /// check.
        /// </summary>
        public ItemStorage(ItemStorageSource source, int width, int height, Type validItem = null,
            ItemStorageWorkMode workMode = ItemStorageWorkMode.Normal)
        {
            Source = source;
            WorkMode = workMode;

            Width = width;
            Height = height;

            Items = new List<BasePickupItem>();
            ValidItemType = new WrappedType(validItem);

            _positions = new BasePickupItem[MaxCapacity];

            for (var i = 0; i < _positions.Length; i++)
            {
                _positions[i] = null;
            }
        }

        /// <summary>
        /// Rebuilds the cell map from the saved positions and sets this storage as the owner of
        /// every item again. An item whose index falls outside the grid stays in Items but gets no
        /// cell.
        /// </summary>
        public void OnAfterLoad()
        {
            _positions = new BasePickupItem[MaxCapacity];
            for (var i = 0; i < _positions.Length; i++)
            {
                _positions[i] = null;
            }

            foreach (var item in Items)
            {
                var pos = PosToIndex(item.InventoryPos);

                if (pos >= 0 && pos < _positions.Length)
                {
                    _positions[pos] = item;
                }

                // The second cell of a two-cell item lies just to the right of its stored
                // position.
                if (item.InventoryWidthSize == 2 && pos + 1 >= 0 && pos + 1 < _positions.Length)
                {
                    _positions[pos + 1] = item;
                }

                item.Storage = this;
            }
        }

        public override string ToString()
        {
            if (!(Empty))
            {
                return $"{Width}x{Height}, x{Items.Count} items, first: {First.Id.ToLog()}";
            }
            return $"{Source}, {Width}x{Height}, Empty";
        }

        /// <summary>
        /// Only raises the stack-count event; listeners do the recalculation.
        /// </summary>
        public void RecalculateWeight()
        {
            OnItemStackCountChanged();
        }

        /// <summary>
        /// Sums each item's own weight plus the weight of any ammo loaded in it.
        /// </summary>
        public float TotalWeight
        {
            get
            {
                float weight = 0;
                foreach (var item in Items)
                {
                    weight += item.TotalWeight;
                    weight += HandleLoadedAmmoWeight(item);
                }

                return weight;
            }
        }

        /// <summary>
        /// Applies only to weapons that need ammo. A locked weapon counts LastReloadAmount and any
        /// other weapon counts CurrentAmmo, each multiplied by the current ammo type's Weight; for
        /// example, 30 rounds of weight 0.01 add 0.3.
        /// </summary>
        private float HandleLoadedAmmoWeight(BasePickupItem weapon)
        {
            var comp = weapon.Comp<WeaponComponent>();
            if (comp == null || !comp.RequireAmmo)
            {
                return 0;
            }

            if (weapon.Locked)
            {
                return comp.LastReloadAmount * comp.CurrentAmmoType.Weight;
            }

            return comp.CurrentAmmo * comp.CurrentAmmoType.Weight;
        }

        /// <summary>
        /// Replaces the cell map with an empty one but leaves Items alone. Callers must place the
        /// items again afterwards, or the grid and the list disagree.
        /// </summary>
        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            _positions = new BasePickupItem[MaxCapacity];
            for (var i = 0; i < _positions.Length; i++)
            {
                _positions[i] = null;
            }
        }

        /// <summary>
        /// Array.Resize keeps the existing cells and appends empty ones. With Width unchanged and
        /// row-major layout, placed items keep their positions. For example, a 4x2 grid grown by 1
        /// goes from 8 cells to 12.
        /// </summary>
        public void ExpandHeight(int height = 1)
        {
            Height += height;
            Array.Resize(ref _positions, MaxCapacity);
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public BasePickupItem GetItemByIndex(int index)
        {
            if (index >= 0 && index < _positions.Length)
                return _positions[index];
            return null;
        }

        /// <summary>
        /// Axes are not range-checked one by one, so an x past the row wraps: with Width 4, (5,0)
        /// maps to index 5, which is cell (1,1).
        /// </summary>
        public BasePickupItem GetItem(int x, int y)
        {
            return GetItemByIndex(PosToIndex(new CellPosition(x, y)));
        }

        /// <summary>
        /// Swaps target into source's cell. The fit is checked with source ignored, then source is
        /// removed without an event and target is placed without an add event. If the target had
        /// another storage, RegisterItem detaches it from there, also without an event. Only
        /// OnItemSwitched is raised.
        /// </summary>
        public bool SwitchItems(BasePickupItem source, BasePickupItem target)
        {
            if (!CanPutItemIfIgnore(target, source, source.InventoryPos, true))
                return false;

            var sourcePos = source.InventoryPos;
            // Removing first frees the cells, so placing the target at the same spot passes the
            // empty-cell test.
            Remove(source, false);
            TryPutItem(target, sourcePos, true, false);
            OnItemSwitched(source, target);
            return true;
        }

        /// <summary>
        /// Does nothing for an item not held here. Every cell holding the item is cleared, so both
        /// cells of a two-cell item are freed.
        /// </summary>
        public void Remove(BasePickupItem item, bool sendEvent = true)
        {
            if (!Items.Contains(item))
                return;

            for (var i = 0; i < _positions.Length; i++)
            {
                if (_positions[i] == item)
                {
                    _positions[i] = null;
                }
            }

            Items.Remove(item);

            item.Storage = null;

            if (sendEvent)
            {
                OnItemRemoved(item);
            }
        }

        public bool ContainsItem(string itemId)
        {
            foreach (BasePickupItem item in Items)
            {
                if (item.Id.Equals(itemId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds up stack sizes over all matching entries, e.g. stacks of 20 and 15 give 35.
        /// </summary>
        public int CountItems(string itemId)
        {
            int result = 0;
            foreach (BasePickupItem item in Items)
            {
                if (item.Id == itemId)
                {
                    result += item.StackCount;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only and places nothing. It works like TryPutItem's checks, except that cells
        /// held by ignoreItem count as free and ignoreItem's width is subtracted from the used
        /// capacity.
        /// </summary>
        public bool CanPutItemIfIgnore(BasePickupItem item, BasePickupItem ignoreItem, CellPosition specialPos, bool hasSpecialPos = false)
        {
            if (!IsCapacityAvailable(item, ignoreItem) || !IsValidItem(item))
                return false;

            var itemSize = item.InventoryWidthSize;
            if (hasSpecialPos)
            {
                var specialPosIndex = PosToIndex(specialPos);
                if (itemSize == 1 && specialPosIndex >= 0 && specialPosIndex < _positions.Length)
                {
                    if (_positions[specialPosIndex] == null || _positions[specialPosIndex] == ignoreItem)
                        return true;
                }
                // A two-cell item may not start in the last column, or it would spill onto the
                // next row. With Width 4, indices 3 and 7 are rejected.
                if (itemSize == 2 && specialPosIndex >= 0 && specialPosIndex + 1 < _positions.Length && specialPosIndex % Width != Width - 1)
                {
                    if (_positions[specialPosIndex] == null || _positions[specialPosIndex] == ignoreItem)
                    {
                        if (_positions[specialPosIndex + 1] == null || _positions[specialPosIndex + 1] == ignoreItem)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            if (itemSize == 1)
            {
                for (var i = 0; i < _positions.Length; i++)
                {
                    if (_positions[i] == null || _positions[i] == ignoreItem)
                        return true;
                }

                return false;
            }

            for (var i = 0; i < _positions.Length; i++)
            {
                if (i % Width != Width - 1)
                {
                    if (_positions[i] == null || _positions[i] == ignoreItem)
                    {
                        if (i + 1 < _positions.Length)
                        {
                            if (_positions[i + 1] == null || _positions[i + 1] == ignoreItem)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the first free slot. If that fails, it adds the item and reshuffles, which can
        /// grow the grid.
        /// </summary>
        public void AddItemAndReshuffleOptional(BasePickupItem item)
        {
            if (!TryPutItem(item, CellPosition.Zero))
            {
                AddItemAndReshuffle(item);
            }
        }

        /// <summary>
        /// Detaches the item from its old storage, which raises that storage's removal event. It
        /// then adds the item to Items and lets Reshuffle place everything, including the new item.
        /// </summary>
        public void AddItemAndReshuffle(BasePickupItem item, bool resize = true)
        {
            if (item.Storage != null)
            {
                item.Storage.Remove(item);
            }

            Items.Add(item);
            item.Storage = null;
            // New content marks the storage as not yet examined.
            WasExamined = false;

            Reshuffle(resize);
        }

        /// <summary>
        /// Sizes the grid from the cells in use, clears Items and places the items again. Two-cell
        /// items go first, so they find adjacent free pairs before one-cell items break up the
        /// rows.
        /// </summary>
        public void Reshuffle(bool resize = true, bool resizeInLowerSize = false)
        {
            if (resize)
            {
                // New height is the cells in use divided by Width, rounded up: 9 cells with Width
                // 4 gives 2, which is bumped to 3.
                var currentCapacity = CurrentCapacity;
                var newHeight = currentCapacity / Width;
                if (Width == 0 || currentCapacity % Width != 0)
                {
                    newHeight++;
                }

                // The grid only grows unless resizeInLowerSize is set. Otherwise it keeps its size
                // and is just cleared.
                if (resizeInLowerSize || Width * newHeight >= Width * Height)
                {
                    Resize(Width, newHeight);
                }
                else
                {
                    for (var i = 0; i < _positions.Length; i++)
                    {
                        _positions[i] = null;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _positions.Length; i++)
                {
                    _positions[i] = null;
                }
            }

            var largerItems = new List<BasePickupItem>();
            var smallerItems = new List<BasePickupItem>();
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].InventoryWidthSize == 2)
                {
                    largerItems.Add(Items[i]);
                }
                else
                {
                    smallerItems.Add(Items[i]);
                }
            }

            // Owners must be cleared first. Otherwise RegisterItem would call Remove on this
            // storage right after adding the item back, and the placement would be undone.
            for (var i = 0; i < Items.Count; i++)
            {
                Items[i].Storage = null;
            }
            Items.Clear();

            for (var i = 0; i < largerItems.Count; i++)
            {
                // Results are ignored. An item that fails to fit stays out of Items and keeps a
                // null Storage.
                TryPutItem(largerItems[i], CellPosition.Zero);
            }

            for (var i = 0; i < smallerItems.Count; i++)
            {
                TryPutItem(smallerItems[i], CellPosition.Zero);
            }
        }

        /// <summary>
        /// Cells in use, as the sum of widths: two two-cell items and one one-cell item use 5.
        /// </summary>
        public int CurrentCapacity
        {
            get
            {
                int current = 0;
                for (var i = 0; i < Items.Count; i++)
                {
                    current += Items[i].InventoryWidthSize;
                }

                return current;
            }
        }

        /// <summary>
        /// Groups items by the runtime type of their primary record. Stackable items are merged
        /// into earlier same-id items of their group. Groups are ordered by InventorySortOrder, and
        /// items within a group by width (widest first) and then by id. Items are then laid out row
        /// by row with a cursor, and rows are added when capacity runs out.
        /// </summary>
        public void SortWithExpandByTypeAndName(SpaceTime spaceTime)
        {
            var typesItems = new Dictionary<Type, List<BasePickupItem>>();
            var typePriority = new Dictionary<Type, int>();
            var sortedTypes = new List<Type>();
            foreach (var item in Items)
            {
                // Composite records are resolved to their primary record, so an item is grouped by
                // its main kind.
                var itemRecord = Data.Items.GetRecord(item.Id, true);
                if (itemRecord is CompositeItemRecord cir)
                    itemRecord = cir.PrimaryRecord;

                // Cleared so that RegisterItem does not call Remove on this storage when the item
                // is placed again.
                item.Storage = null;
                var itemType = itemRecord.GetType();
                if (typesItems.TryGetValue(itemType, out var data))
                {
                    bool putToContainer = true;
                    foreach (var itemInContainer in data)
                    {
                        // Non-stackable items are never merged.
                        if (!item.IsStackable)
                            break;

                        if (itemInContainer.Id == item.Id)
                        {
                            bool isMerged = false;
                            if (ItemInteractionSystem.Merge(spaceTime, item, itemInContainer, ref isMerged) && isMerged)
                            {
                                putToContainer = false;
                                break;
                            }
                        }
                    }
                    if (putToContainer)
                        data.Add(item);
                }
                else
                {
                    typePriority.Add(itemType, itemRecord.InventorySortOrder);
                    sortedTypes.Add(itemType);
                    typesItems.Add(itemType, new List<BasePickupItem> { item });
                }
            }

            // List.Sort is not stable, so types with equal sort order may end up in either
            // relative order.
            sortedTypes.Sort((x, y) => typePriority[x].CompareTo(typePriority[y]));
            foreach (var kvp in typesItems)
            {
                kvp.Value.Sort(SortingComparison);
            }

            for (var i = 0; i < _positions.Length; i++)
            {
                _positions[i] = null;
            }
            Items.Clear();

            // The cursor moves left to right, and each successful placement advances it by the
            // item's width.
            var currentXPosition = 0;
            var currentYPosition = 0;

            var failedToResize = new List<BasePickupItem>();
            foreach (var sortedType in sortedTypes)
            {
                foreach (var item in typesItems[sortedType])
                {
                    if (!TryPutItem(item, new CellPosition(currentXPosition, currentYPosition), true))
                    {
                        // If the item is wider than what is left of the row, the cursor moves to
                        // the next row, e.g. a two-cell item at x 3 with Width 4. A row is added
                        // only when total capacity is short.
                        if (Width - currentXPosition < item.InventoryWidthSize)
                        {
                            currentXPosition = 0;
                            currentYPosition++;
                            if (!IsCapacityAvailable(item))
                            {
                                ExpandHeight(1);
                            }
                        }

                        if (!TryPutItem(item, new CellPosition(currentXPosition, currentYPosition), true))
                        {
                            // An item that still does not fit is retried at the first free slot
                            // after the loop.
                            failedToResize.Add(item);
                        }
                        else
                        {
                            currentXPosition += item.InventoryWidthSize;
                        }
                    }
                    else
                    {
                        currentXPosition += item.InventoryWidthSize;
                    }

                    if (currentXPosition >= Width)
                    {
                        currentXPosition = 0;
                        currentYPosition++;
                    }
                }
            }

            // Fallback for leftovers: the first free slot, then one extra row. If both fail, only
            // an error is logged, and the item is not in Items.
            foreach (var item in failedToResize)
            {
                if (!TryPutItem(item, CellPosition.Zero))
                {
                    ExpandHeight(1);
                    if (!TryPutItem(item, CellPosition.Zero))
                    {
                        Debug.LogError($"Failed put item {item.Id} after sorting.");
                    }
                }
            }
        }

        /// <summary>
        /// Removes items one at a time with events, so listeners see each removal.
        /// </summary>
        public void RemoveAllItems()
        {
            while (!Empty)
            {
                Remove(First);
            }
        }

        /// <summary>
        /// Takes count units from matching stacks, starting from the end of Items, and removes
        /// stacks that run out. For example, count 25 over a 20 stack followed by a 10 stack
        /// removes the 10 stack and leaves 5 in the other. Iterating backwards keeps indices valid
        /// after a removal. Any amount left over when the stacks run out is ignored.
        /// </summary>
        public void RemoveSpecificItem(string itemId, short count)
        {
            for (var i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i].Id.Equals(itemId))
                {
                    if (Items[i].StackCount <= count)
                    {
                        count -= Items[i].StackCount;
                        Remove(Items[i]);
                    }
                    else
                    {
                        Items[i].StackCount -= count;
                        count = 0;
                    }

                    if (count <= 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Applies the new size and places all items again, wider ones first. Items that do not fit
        /// go into excessItems, out of Items and with a null Storage. The list is cleared first, so
        /// it holds only this call's overflow.
        /// </summary>
        public void ResizeAndReshuffle(int width, int height, ref List<BasePickupItem> excessItems)
        {
            excessItems.Clear();
            Resize(width, height);

            var largerItems = new List<BasePickupItem>();
            var smallerItems = new List<BasePickupItem>();
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i].InventoryWidthSize == 2)
                {
                    largerItems.Add(Items[i]);
                }
                else
                {
                    smallerItems.Add(Items[i]);
                }
            }

            // As in Reshuffle, owners are cleared so that RegisterItem does not remove the items
            // again from this storage.
            for (var i = 0; i < Items.Count; i++)
            {
                Items[i].Storage = null;
            }
            Items.Clear();

            for (var i = 0; i < largerItems.Count; i++)
            {
                if (!TryPutItem(largerItems[i], CellPosition.Zero))
                {
                    excessItems.Add(largerItems[i]);
                }
            }
            for (var i = 0; i < smallerItems.Count; i++)
            {
                if (!TryPutItem(smallerItems[i], CellPosition.Zero))
                {
                    excessItems.Add(smallerItems[i]);
                }
            }
        }

        /// <summary>
        /// With hasSpecialPos set, tries only that cell; otherwise scans row-major for the first
        /// free cell or free horizontal pair. On success it sets InventoryPos and registers the
        /// item. It fails for a null item, an invalid type or mode, or too little capacity.
        /// specialPos is ignored unless hasSpecialPos is true.
        /// </summary>
        public bool TryPutItem(BasePickupItem item, CellPosition specialPos = default, bool hasSpecialPos = false, bool sendEvent = true)
        {
            if (item == null || !IsCapacityAvailable(item) || !IsValidItem(item))
                return false;
            var itemSize = item.InventoryWidthSize;

            if (hasSpecialPos)
            {
                var specialPosIndex = PosToIndex(specialPos);
                // Unlike CanPutItemIfIgnore, a cell held by any item, even this one, blocks
                // placement.
                if (itemSize == 1 && specialPosIndex >= 0 && specialPosIndex < _positions.Length && _positions[specialPosIndex] == null)
                {
                    _positions[specialPosIndex] = item;

                    CalculatePositionByIndex(specialPosIndex, ref item.InventoryPos);

                    RegisterItem(item, sendEvent);
                    return true;
                }
                if (itemSize == 2
                    && specialPosIndex >= 0
                    && specialPosIndex + 1 < _positions.Length
                    && specialPosIndex % Width != Width - 1
                    && _positions[specialPosIndex] == null && _positions[specialPosIndex + 1] == null)
                {
                    _positions[specialPosIndex] = item;
                    _positions[specialPosIndex + 1] = item;

                    CalculatePositionByIndex(specialPosIndex, ref item.InventoryPos);

                    RegisterItem(item, sendEvent);
                    return true;
                }

                return false;
            }

            if (itemSize == 1)
            {
                for (var i = 0; i < _positions.Length; i++)
                {
                    if (_positions[i] == null)
                    {
                        _positions[i] = item;

                        CalculatePositionByIndex(i, ref item.InventoryPos);

                        RegisterItem(item, sendEvent);
                        return true;
                    }
                }

                return false;
            }

            // Example with Width 3 and cell 1 taken: index 0 fails on its neighbour, index 1 is
            // occupied and index 2 is the last column, so the first pair found starts at index 3.
            for (var i = 0; i < _positions.Length; i++)
            {
                if (i % Width != Width - 1)
                {
                    if (_positions[i] == null && i + 1 < _positions.Length && _positions[i + 1] == null)
                    {
                        _positions[i] = item;
                        _positions[i + 1] = item;

                        CalculatePositionByIndex(i, ref item.InventoryPos);

                        RegisterItem(item, sendEvent);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tests whether item can go at specialPos, counting cells it already holds as free. In
        /// OneItem mode the current single item is ignored in the capacity check, and an occupied
        /// or out-of-range target still yields true.
        /// </summary>
        public bool CanReplaceItem(BasePickupItem item, CellPosition specialPos)
        {
            if (!((WorkMode == ItemStorageWorkMode.OneItem ? IsCapacityAvailable(item, First) : IsCapacityAvailable(item, null))
                  && IsValidItem(item)))
                return false;
            var itemSize = item.InventoryWidthSize;

            var specialPosIndex = PosToIndex(specialPos);
            if (itemSize == 1 && specialPosIndex >= 0 && specialPosIndex < _positions.Length)
            {
                if (_positions[specialPosIndex] == null || _positions[specialPosIndex] == item)
                    return true;
            }
            if (itemSize == 2 && specialPosIndex >= 0 && specialPosIndex + 1 < _positions.Length && specialPosIndex % Width != Width - 1)
            {
                if ((_positions[specialPosIndex] == null || _positions[specialPosIndex] == item)
                    && (_positions[specialPosIndex + 1] == null || _positions[specialPosIndex + 1] == item))
                {
                    return true;
                }
                return WorkMode == ItemStorageWorkMode.OneItem;
            }

            return WorkMode == ItemStorageWorkMode.OneItem;
        }

        /// <summary>
        /// Row-major inverse of PosToIndex: with Width 4, index 6 gives (2,1).
        /// </summary>
        public void CalculatePositionByIndex(int index, ref CellPosition pos)
        {
            pos.X = index % Width;
            pos.Y = index / Width;
        }

        /// <summary>
        /// With Width 4, (2,1) gives 6. There is no bounds check, so callers must range-check the
        /// result.
        /// </summary>
        public int PosToIndex(CellPosition pos)
        {
            return pos.Y * Width + pos.X;
        }

        /// <summary>
        /// Adds one row if the first try fails. A second failure is silent, e.g. a two-cell item
        /// with Width 1 or an invalid item.
        /// </summary>
        public void ExpandHeightAndPutItem(BasePickupItem item)
        {
            if (!TryPutItem(item, CellPosition.Zero))
            {
                ExpandHeight(1);
                TryPutItem(item, CellPosition.Zero);
            }
        }

        /// <summary>
        /// Adds the item to Items before detaching it from its previous storage. If item.Storage
        /// already points here, callers must clear it first, or Remove undoes the placement.
        /// sendEvent is passed on, so the old storage raises OnItemRemoved only when this one
        /// raises OnItemAdded.
        /// </summary>
        private void RegisterItem(BasePickupItem item, bool sendEvent = true)
        {
            Items.Add(item);
            item.Storage?.Remove(item, sendEvent);

            item.Storage = this;

            if (sendEvent)
            {
                OnItemAdded(item);
            }
        }

        /// <summary>
        /// Both the type check and the mode check must pass. A null wrapped type accepts all items.
        /// Normal and OneItem accept any size, while Only1Size, Only2Size and OnlyVestItems filter
        /// by width or by vest permission.
        /// </summary>
        public bool IsValidItem(BasePickupItem item)
        {
            if (item == null)
                return false;

            bool typeCheck = ValidItemType.Type == null
                             || ValidItemType != null && item.Is(ValidItemType.Type);

            var isOnly1SizeType = WorkMode == ItemStorageWorkMode.Only1Size && item.InventoryWidthSize == 1;
            var isOnly2SizeType = WorkMode == ItemStorageWorkMode.Only2Size && item.InventoryWidthSize == 2;
            var isVestOnlyType = WorkMode == ItemStorageWorkMode.OnlyVestItems && item.CanPutInVest;

            bool isWorkModeCheck = isOnly1SizeType
                                   || isOnly2SizeType
                                   || isVestOnlyType
                                   || WorkMode == ItemStorageWorkMode.Normal || WorkMode == ItemStorageWorkMode.OneItem;
            return typeCheck && isWorkModeCheck;
        }

        /// <summary>
        /// In OneItem mode this only checks that the storage is empty, or holds exactly one item
        /// when ignoreItem is given, whatever the sizes. Other modes compare used cells plus the
        /// item's width (minus ignoreItem's) with MaxCapacity. For example, with 7 of 8 cells used,
        /// adding a two-cell item fails, but swapping out a one-cell item gives 7 + 2 - 1 = 8 and
        /// passes. Fragmentation is left to the cell scans.
        /// </summary>
        private bool IsCapacityAvailable(BasePickupItem item, BasePickupItem ignoreItem = null)
        {
            bool nativeCapacityCheck = false;
            bool isCapacityCheck = false;
            if (ignoreItem != null)
            {
                nativeCapacityCheck = WorkMode == ItemStorageWorkMode.OneItem && (Items.Count - 1) == 0;
                isCapacityCheck = WorkMode != ItemStorageWorkMode.OneItem &&
                                  CurrentCapacity + item.InventoryWidthSize - ignoreItem.InventoryWidthSize <=
                                  MaxCapacity;
            }
            else
            {
                nativeCapacityCheck = WorkMode == ItemStorageWorkMode.OneItem && Items.Count == 0;
                isCapacityCheck = WorkMode != ItemStorageWorkMode.OneItem &&
                                  CurrentCapacity + item.InventoryWidthSize <= MaxCapacity;
            }

            return nativeCapacityCheck || isCapacityCheck;
        }

        /// <summary>
        /// Wider items come first, then ordinal id order: a two-cell item precedes a one-cell one,
        /// and "ammo_a" precedes "ammo_b".
        /// </summary>
        private int SortingComparison(BasePickupItem x, BasePickupItem y)
        {
            if (x.InventoryWidthSize != y.InventoryWidthSize)
            {
                if (x.InventoryWidthSize < y.InventoryWidthSize)
                    return +1;
                return -1;
            }

            return string.CompareOrdinal(x.Id, y.Id);
        }
    }
}
