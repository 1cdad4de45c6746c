/*
 * Lays out an item storage as a grid of pooled slots and builds only the rows near the scrolled
 * viewport. Initialize sizes the content and rebuilds the visible rows. When the child scroll
 * component changes its value, rows leaving the window are pooled or reused for rows entering it.
 * Around every rebuild the navigation selection is recorded by cell position and reselected on the
 * new slot at that position, because slot objects get swapped. In input modes other than keyboard
 * and mouse, moving the selection to another row centers the scroll on it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN {
    public class ItemGrid : MonoBehaviour {
        [SerializeField]
        private Vector2 _spacing = Vector2.zero;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(24f, 24f);
        [SerializeField]
        private RectTransform _slotsRoot = default!;
        [SerializeField]
        private string _emptySlotTooltipTag = default!;

        private ItemStorage _storage = default!;

        private readonly List<ItemSlot> _slots = new List<ItemSlot>();
        private readonly List<GameObject> _fakeSlots = new List<GameObject>();
        /// <summary>
        /// One flag per storage row, true while that row's slots are built; rows are always built
        /// or culled as a whole.
        /// </summary>
        private List<bool> _slotsExist = new List<bool>(10);
        /// <summary>
        /// Holds the slots culled in this pass. They stay in _slots, so CreateItemSlot can reassign
        /// them before any leftovers go back to the pool.
        /// </summary>
        private List<ItemSlot> _slotsToReuse = new List<ItemSlot>(10);
        private ItemGridScroll _itemGridScroll = default!;
        private bool _navigationHasSelected;
        private CellPosition _navigationSelectedPos;
        /// <summary>
        /// The selection's row in the last Update, used to detect row changes. OnEnable sets it
        /// negative, so the first selection after enabling is only recorded.
        /// </summary>
        private CellPosition _prevNavigationSelectedPos;

        public ItemStorage Storage => _storage;
        public Vector2 Spacing => _spacing;
        public Vector2 CellsSize => _cellSize;
        public IEnumerable<ItemSlot> AllVisibleSlots => _slots;
        public ItemGridScroll ItemGridScroll => _itemGridScroll;

        public void Initialize(ItemStorage storage) {
            _storage = storage;

            // Each cell adds its size plus one spacing; for example, 8 columns of 24 with spacing
            // 2 give a width of 208.
            float width = storage.Width * _cellSize.x + storage.Width * _spacing.x;
            float height = storage.Height * _cellSize.y + storage.Height * _spacing.y;

            _slotsRoot.sizeDelta = new Vector2(width, height);
            _slotsExist.Clear();
            for(int i = 0; i < storage.Height; i++)
                _slotsExist.Add(false);

            // The selection must be cached before FreeSlots, because FreeSlots returns the
            // selected slot object to the pool.
            CacheNavigationSelection();
            FreeSlots();
            CullSlotsOutsideViewport();
            RestoreNavigationSelection();
        }

        public ItemSlot? GetActuallyVisibleSlot(int index) {
            if(index < 0 || index >= _slots.Count)
                return null;

            return _slots[index];
        }

        public ItemSlot? GetLeftUpperVisibleSlot() {
            if(_slots.Count == 0)
                return null;

            var leftUpperSlot = _slots[0];
            // A slot replaces the candidate only when it is at or left of it and at or above it,
            // so on ties the later slot wins.
            foreach(var itemSlot in _slots) {
                if(itemSlot.CellPos.X <= leftUpperSlot.CellPos.X && itemSlot.CellPos.Y <= leftUpperSlot.CellPos.Y)
                    leftUpperSlot = itemSlot;
            }

            return leftUpperSlot;
        }

        private void CacheNavigationSelection() {
            var navigation = UI.Navigation;
            _navigationHasSelected = false;
            _navigationSelectedPos = CellPosition.Zero;
            foreach(var slot in _slots) {
                if(navigation.Selected == slot) {
                    _navigationHasSelected = true;
                    _navigationSelectedPos = slot.CellPos;
                }
            }
        }

        private void RestoreNavigationSelection() {
            var navigation = UI.Navigation;
            if(_navigationHasSelected) {
                var slot = GetSlot(_navigationSelectedPos);
                if(slot != null)
                    navigation.Select(slot);
            }
        }

        private void CullSlotsOutsideViewport() {
            int topMaxVisibleRow = 0;
            float computedOffset = 0f;
            float contentScroll = _slotsRoot.anchoredPosition.y;
            // Steps down one row height at a time until the accumulated offset reaches the scroll
            // offset. For example, row height 24 and scroll 50 give offsets 24, 48 and 72, so the
            // result is row 3.
            while(computedOffset < contentScroll) {
                computedOffset += _cellSize.y + _spacing.y;
                topMaxVisibleRow++;
            }

            if(contentScroll - computedOffset > _cellSize.y / 2f)
                topMaxVisibleRow++;

            _slotsToReuse.Clear();
            for(int i = _slots.Count - 1; i >= 0; i--) {
                var slot = _slots[i];
                var pos = slot.CellPos;
                // Keeps the rows from one above to four below that row, six rows in all; in the
                // example, rows 2 to 7 stay.
                if(pos.Y > topMaxVisibleRow + 4 || pos.Y < topMaxVisibleRow - 1) {
                    _slotsExist[pos.Y] = false;
                    _slotsToReuse.Add(_slots[i]);
                }
            }

            for(int y = topMaxVisibleRow - 1; y <= topMaxVisibleRow + 4; y++) {
                // Rows outside the storage are skipped, so fewer rows are built near the top or
                // bottom.
                if(y < 0 || y >= _slotsExist.Count || y >= _storage.Height)
                    continue;

                if(!_slotsExist[y]) {
                    _slotsExist[y] = true;
                    for(int x = 0; x < _storage.Width; x++) {
                        CreateItemSlot(x, y, out bool ignoreNextItem);
                        // A two-cell-wide item covers this cell and the next one, so the next
                        // column is not built separately.
                        if(ignoreNextItem)
                            x++;
                    }
                }
            }

            // Culled slots that were not reassigned to new rows lose their hint tag, go back to
            // the pool and are dropped from _slots.
            foreach(var slot in _slotsToReuse) {
                slot.ConfigureEmptyHintTag(string.Empty);
                UI.Pools.ItemSlots.Put(slot.gameObject);
                _slots.Remove(slot);
            }

            _slotsToReuse.Clear();
        }

        private ItemSlot? GetSlot(CellPosition position) {
            foreach(var itemSlot in _slots) {
                if(itemSlot.CellPos.Equals(position))
                    return itemSlot;
            }

            return null;
        }

        private void CreateItemSlot(int x, int y, out bool ignoreNextItem) {
            var item = _storage.GetItem(x, y);

            ItemSlot slot;
            // Reused slots are already in _slots and already parented; only slots newly taken from
            // the pool are added.
            if(_slotsToReuse.Count == 0) {
                slot = UI.Pools.ItemSlots.Take().GetComponent<ItemSlot>();
                slot.transform.SetParent(_slotsRoot, false);
                _slots.Add(slot);
            }
            else {
                slot = _slotsToReuse[0];
                _slotsToReuse.RemoveAt(0);
            }

            ignoreNextItem = false;
            slot.ConfigureEmptyHintTag(_emptySlotTooltipTag);
            slot.ConfigureDefaultSize(_cellSize.x, _cellSize.y);

            if(item != null) {
                // An item slot takes the item's own inventory position rather than the scanned
                // cell.
                slot.CellPos = item.InventoryPos;
                slot.Initialize(item, item.Storage, ItemSlot.DisplayMode.Item);
                if(item.InventoryWidthSize == 2) {
                    ignoreNextItem = true;
                    // Advancing x makes the position formula below use the item's right cell,
                    // which centers a two-cell slot across both cells.
                    x += 1;
                }
            }
            else {
                slot.CellPos = new CellPosition(x, y);
                slot.InitializeEmpty(_storage);
            }

            var slotWidth = item == null || item.InventoryWidthSize == 1 ? _cellSize.x : _cellSize.x * 2 + _spacing.x;
            // The center is the right edge of column x minus half the slot width. With 24-unit
            // cells and no spacing, a one-cell slot at x 0 sits at 12. A two-cell item at x 0 uses
            // x 1 and width 48, so it lands at 24 and spans 0 to 48.
            var slotX = _cellSize.x + x * _cellSize.x + x * _spacing.x - slotWidth / 2;
            // Rows run down from the top, so the value is negated. With 24-unit cells and no
            // spacing, row 2 sits at minus 60, the center of that row.
            var slotY = -(_cellSize.y + y * _cellSize.y + y * _spacing.y - _cellSize.y / 2);

            var position = new Vector3(slotX, slotY, 0);
            slot.transform.localPosition = position;
            slot.CachedLocalPosition = position;
        }

        public void InitFakeGrid(int width, int height) {
            FreeFakeSlots();
            for(int row = 0; row < height; row++) {
                for(int column = 0; column < width; column++) {
                    // Fake slots fill only the cells inside the requested area that lie beyond the
                    // storage's width or height. The storage must already be set by Initialize.
                    if(column >= _storage.Width || row >= _storage.Height) {
                        var instance = UI.Pools.FakeItemSlots.Take();
                        instance.transform.SetParent(_slotsRoot, false);

                        var rect = (RectTransform)instance.transform;
                        // Centered using the fake prefab's own size rather than the cell size.
                        var instanceX = _cellSize.x + column * _cellSize.x + column * _spacing.x - rect.sizeDelta.x / 2;
                        var instanceY = -(_cellSize.y + row * _cellSize.y + row * _spacing.y - rect.sizeDelta.y / 2);

                        instance.transform.localPosition = new Vector3(instanceX, instanceY, 0);
                        _fakeSlots.Add(instance);
                    }
                }
            }
        }

        private void Awake() {
            // The scroll component is optional; without it, the visible rows are rebuilt only by
            // Initialize.
            _itemGridScroll = GetComponentInChildren<ItemGridScroll>();
            if(_itemGridScroll != null) {
                _itemGridScroll.OnValueChanged += ItemGridScrollOnValueChanged;
                _itemGridScroll.OnScrollFinished += ItemGridScrollOnScrollFinished;
            }
        }

        private void OnEnable() {
            _prevNavigationSelectedPos = new CellPosition(-10000, -10000);
        }

        private void OnDisable() {
            // Clearing the row flags makes later culling treat every row as unbuilt.
            FreeSlots();
            for(int i = 0; i < _slotsExist.Count; i++)
                _slotsExist[i] = false;
            FreeFakeSlots();
        }

        private void Update() {
            if(SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
                return;

            if(_itemGridScroll != null) {
                CacheNavigationSelection();
                if(_navigationHasSelected) {
                    // Only a change of row recenters the view. A negative previous row means
                    // nothing has been recorded since enabling, so the first selection does not
                    // make the view jump.
                    if(_prevNavigationSelectedPos.Y != _navigationSelectedPos.Y && _prevNavigationSelectedPos.Y >= 0) {
                        _itemGridScroll.CenterOn(GetSlot(_navigationSelectedPos), _storage.Height, _cellSize, _spacing);
                    }

                    _prevNavigationSelectedPos = _navigationSelectedPos;
                }
            }
        }

        private void ItemGridScrollOnValueChanged(float obj) {
            // The scroll component sets its value when it is enabled, which can happen before
            // Initialize has supplied a storage.
            if(_storage == null)
                return;

            CacheNavigationSelection();
            CullSlotsOutsideViewport();
            RestoreNavigationSelection();
        }

        private void ItemGridScrollOnScrollFinished(Vector3 focusWorldPos) {
            if(_storage == null)
                return;

            var navigation = UI.Navigation;
            // Reselects by the focus position captured when the stick scroll began, because the
            // scroll component held the navigation selection during scrolling.
            navigation.Select(focusWorldPos);
            var navSelected = navigation.Selected;
            if(navSelected != null) {
                if(navSelected is ItemSlot slot) {
                    // Storing the cell as both the current and previous position keeps Update from
                    // recentering on this selection.
                    _navigationSelectedPos = slot.CellPos;
                    _prevNavigationSelectedPos = slot.CellPos;
                }
            }
        }

        private void FreeSlots() {
            for(int i = 0; i < _slots.Count; i++) {
                // The hint tag is cleared before pooling, so a slot reused elsewhere does not keep
                // this grid's tag.
                _slots[i].ConfigureEmptyHintTag(string.Empty);
                UI.Pools.ItemSlots.Put(_slots[i].gameObject);
            }
            _slots.Clear();
        }

        private void FreeFakeSlots() {
            foreach(var fakeSlot in _fakeSlots)
                UI.Pools.FakeItemSlots.Put(fakeSlot);
            _fakeSlots.Clear();
        }
    }
}
