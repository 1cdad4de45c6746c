/*
 * Shows an ItemStorage taken from an ItemTab in a scrollable ItemGrid, with a close button and an
 * optional take-all button. Refresh toggles visibility, resets the scroll on the first show, binds
 * the tab content and applies any caption registered for that content. DropItemInTab places an
 * item dropped on a tab into its storage, and Hide clears the bound storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ItemsStorageView : MonoBehaviour, IItemTabTargetWindow
    {
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private CommonButton _takeAllButton;
        [SerializeField] protected ItemGrid _itemGrid;
        [SerializeField] private CommonScrollBar _scrollbar;
        [SerializeField] private LocalizableLabel _captionLabel;
        /// <summary>
        /// Keyed by the tab content object, which is what Refresh looks up.
        /// </summary>
        private readonly Dictionary<object, string> _captions = new Dictionary<object, string>();
        private ItemStorage _itemStorage;
        
        public bool IsViewActive => gameObject.activeSelf;

        public ItemStorage Storage => _itemStorage;

        protected virtual void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            if (_takeAllButton != null)
            {
                _takeAllButton.OnClick += TakeAllButtonOnClick;
            }
        }

        /// <summary>
        /// Registering a caption again for the same key replaces the earlier text.
        /// </summary>
        public void AddCaptionByTab(object tab, string text)
        {
            if (!_captions.TryAdd(tab, text))
            {
                _captions[tab] = text;
            }
        }

        public void Refresh(bool show, ItemTab tab)
        {
            var lastActiveSelf = gameObject.activeSelf;
            gameObject.SetActive(show);
            if (show)
            {
                // The scroll resets to 1 only when the view goes from hidden to shown, so
                // refreshing an open view keeps its scroll.
                if (lastActiveSelf != show)
                {
                    _scrollbar.Value = 1f;
                }

                InitContent(tab.Content as ItemStorage);

                if (_captions.TryGetValue(tab.Content, out var caption))
                {
                    _captionLabel.ChangeLabel(String.Empty);
                    _captionLabel.SetRawText(caption);
                }
            }
        }

        public bool DropItemInTab(BasePickupItem item, ItemTab tab)
        {
            var itemStorage = tab.Content as ItemStorage;
            // Ship and station cargo always accept the drop: first the zero cell is tried, and if
            // that fails the storage grows by one row and the item is added there.
            if (itemStorage.Source == ItemStorageSource.ShipCargo ||
                itemStorage.Source == ItemStorageSource.StationCargo
                )
            {
                if (itemStorage.TryPutItem(item, CellPosition.Zero) == false)
                {
                    itemStorage.ExpandHeight(1);
                    itemStorage.AddItemAndReshuffleOptional(item);
                }

                return true;
            }

            bool merged;
            // Other storages first try to merge into existing stacks; only a reported merge
            // returns true early, otherwise placement at the zero cell decides the result.
            if (ItemInteractionSystem.TryMergeIntoStorage(itemStorage, item,
                    SingletonMonoBehaviour<ItemFactory>.Instance.GetGameTimeNow(), out merged))
            {
                if (merged)
                {
                    return true;
                }
            }

            return itemStorage.TryPutItem(item, CellPosition.Zero);
        }

        public void Hide()
        {
            _itemStorage = null;
            gameObject.SetActive(false);
        }

        protected virtual void InitContent(ItemStorage storage)
        {
            _itemStorage = storage;

            _itemGrid.Initialize(storage);
            // The scrollbar appears only when the storage is taller than 4 rows.
            _itemGrid.InitFakeGrid(8, 4);
            _scrollbar.gameObject.SetActive(_itemStorage.Height > 4);
        }

        private void TakeAllButtonOnClick(CommonButton obj, int clickCount)
        {
            // Take-all does nothing on an empty storage.
            if (_itemStorage.Empty)
            {
                return;
            }

            UI.Get<InventoryScreen>().TakeAllFromItemStorage(this);
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.BackToDefault();
        }
    }
}
