/*
 * Registry of all floor piles, saved with the game state. It keeps a saved list and an unsaved
 * position-to-pile dictionary for lookups. OnAfterLoad rebuilds the dictionary from non-empty
 * piles, OnBeforeSave removes empty piles from both, and GetOrCreate adds new piles to both.
 * Position lookups use the dictionary, while ClearFloorFromItems scans the list.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class ItemsOnFloor : IBeforeSave, IAfterLoad, IWrapTypeOnSave
    {
        [Save] public List<ItemOnFloor> Values = new List<ItemOnFloor>();
        
        /// <summary>
        /// Not saved. OnAfterLoad rebuilds it, mapping only piles that still hold items.
        /// </summary>
        private Dictionary<CellPosition, ItemOnFloor> _posToItem 
            = new Dictionary<CellPosition, ItemOnFloor>();

        public void OnBeforeSave()
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited. The map entry is
            // removed only if it still points to this very pile, so another pile mapped at the
            // same cell keeps its entry.
            for (int i = Values.Count - 1; i >= 0; i--)
            {
                if (Values[i].Storage.Empty)
                {
                    if (_posToItem.TryGetValue(Values[i].pos, out var mapped) && mapped == Values[i])
                        _posToItem.Remove(Values[i].pos);
                    Values.RemoveAt(i);
                }
            }
        }
        
        public void OnAfterLoad()
        {
            foreach (var item in Values)
            {
                if(!item.Storage.Empty)
                    _posToItem[item.pos] = item;
            }
        }

        /// <summary>
        /// Returns the mapped pile at pos, even an empty one. Otherwise asks ItemFactory for a new
        /// pile with zero show delay and records it in both the list and the map.
        /// </summary>
        public ItemOnFloor GetOrCreate(CellPosition pos)
        {
            var item = Get(pos);
            if (item != null)
            {
                return item;
            }

            item = SingletonMonoBehaviour<ItemFactory>.Instance
                .CreateItemOnFloor(pos.X, pos.Y, 0);
            
            Values.Add(item);
            _posToItem[item.pos] = item;
            return item;
        }
        
        /// <summary>
        /// Empty piles that remain until the next save are skipped.
        /// </summary>
        public bool HasAnyItemOnFloor()
        {
            foreach (var item in Values)
            {
                if (!item.Storage.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A cell counts as empty when no pile is mapped there or the mapped pile's storage is
        /// empty.
        /// </summary>
        public bool IsEmpty(int x, int y)
        {
            var itemOnFloor = Get(x, y);
            return itemOnFloor == null || itemOnFloor.Storage.Empty;
        }
        public bool ContainsItem(int x, int y, string itemId)
        {
            var itemOnFloor = Get(x, y);
            return itemOnFloor != null && itemOnFloor.Storage.ContainsItem(itemId);
        }
        
        public ItemOnFloor Get(CellPosition pos)
        {
            if (_posToItem.TryGetValue(pos, out var res))
            {
                return res;
            }

            return null;
        }

        public ItemOnFloor Get(int x, int y)
        {
            return Get(new CellPosition(x, y));
        }

        public void ClearFloorFromItems(CellPosition pos)
        {
            ClearFloorFromItems(pos.X, pos.Y);
        }
        
        /// <summary>
        /// Scans the list rather than the map and empties only the first pile found at (x, y). That
        /// pile object stays in the list until OnBeforeSave removes it.
        /// </summary>
        public void ClearFloorFromItems(int x, int y)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                var itemPos = Values[i];
                if (itemPos.pos.X == x && itemPos.pos.Y == y)
                {
                    itemPos.Storage.RemoveAllItems();
                    break;
                }
            }
        }
    }
}
