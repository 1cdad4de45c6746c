/*
 * A recipe entry in a workbench list that shows the output item's icon and tooltip and fills the
 * required-component slots, marking which ones the inventory covers. OnStartProduction fires on
 * click or navigation confirm, but only when every shown component is available. The pointer hover
 * border is likewise only shown for craftable recipes. The two static caches are scratch space
 * shared by all panels and hold meaningful data only during one RefreshComponentsAvailable call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class WorkbenchReceiptPanel : Navigable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
        ISnapTooltipToRightCorner
    {
        [SerializeField]
        private Image _border;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private ItemTooltipHandler _itemTooltipHandler;
        [SerializeField]
        private ItemReceiptRequiredSlot[] _requiredSlots;

        /// <summary>
        /// Static and shared by every panel, so each refresh clears both caches before use.
        /// </summary>
        private static Dictionary<string, int> _itemsCache = new Dictionary<string, int>();
        private static List<string> _receiptsCache = new List<string>();
         
        public WorkbenchReceiptRecord Receipt { get; private set; }
        public bool HasCompsToCraft { get; private set; }
        
        /// <summary>
        /// Starts as a no-op handler so it can be invoked when nothing is subscribed.
        /// </summary>
        public event Action<WorkbenchReceiptPanel> OnStartProduction = a => { };

        private bool _isSelected;

        public void Initialize(WorkbenchReceiptRecord receipt, Inventory inventoryController)
        {
            // Assigned first because RefreshComponentsAvailable reads Receipt.
            Receipt = receipt;
            
            _border.gameObject.SetActive(false);
            _isSelected = false;
            _icon.sprite =
                SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(Data.Items.GetRecord(receipt.OutputItem).ItemDesc);
            _icon.SetNativeSizeX100();
            _itemTooltipHandler.Initialize(null, Data.Items.GetRecord(receipt.OutputItem));
            RefreshComponentsAvailable(inventoryController);
        }

        public override void Select()
        {
            _border.gameObject.SetActive(true);
            // Navigation selection drives the item tooltip the same way a pointer hover would.
            _itemTooltipHandler.OnPointerEnter(default);
        }

        public override void Diselect()
        {
            _border.gameObject.SetActive(false);
            _itemTooltipHandler.OnPointerExit(default);
        }

        public override void EvaluateConfirm()
        {
            if (HasCompsToCraft)
            {
                OnStartProduction?.Invoke(this);
            }
        }

        public void Refresh(Inventory inventoryController)
        {
            RefreshComponentsAvailable(inventoryController);
        }
        
        /// <summary>
        /// A request to select an uncraftable recipe is ignored, while deselecting always applies.
        /// </summary>
        public void MakeSelected(bool val)
        {
            if (!HasCompsToCraft && val)
            {
                return;
            }

            _isSelected = val;
            _border.gameObject.SetActive(_isSelected);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!HasCompsToCraft)
            {
                return;
            }
            
            _border.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!HasCompsToCraft)
            {
                return;
            }
            
            // Restores the border to the stored selection state rather than simply hiding it.
            _border.gameObject.SetActive(_isSelected);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!HasCompsToCraft)
            {
                return;
            }
            
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            OnStartProduction?.Invoke(this);
        }

        /// <summary>
        /// The first pass totals the stack counts of each distinct required item across all
        /// storages, using the cache to skip items already counted. It also expands each
        /// requirement into one entry per unit. The second pass gives entries to slots in order and
        /// consumes the counts. For example, a recipe needing 3 A with 2 A in stock produces
        /// entries [A, A, A]; slots 0 and 1 are marked available, slot 2 is not, and
        /// HasCompsToCraft becomes false. Entries beyond the slot count are neither shown nor
        /// checked, and extra slots are hidden.
        /// </summary>
        private void RefreshComponentsAvailable(Inventory inventoryController)
        {
            _itemsCache.Clear();
            _receiptsCache.Clear();
            // Starts true, so a recipe whose requirements fill no slot counts as craftable.
            HasCompsToCraft = true;
            
            foreach (var receiptItem in Receipt.RequiredItems)
            {
                var availableCount = 0;
                if (!_itemsCache.ContainsKey(receiptItem.ItemId))
                {
                    foreach (var storage in inventoryController.Storages)
                    {
                        foreach (var item in storage.Items)
                        {
                            if (item.Id.Equals(receiptItem.ItemId))
                            {
                                availableCount += item.StackCount;
                            }
                        }
                    }
                    _itemsCache.Add(receiptItem.ItemId, availableCount);
                }

                for (int i = 0; i < receiptItem.Count; i++)
                {
                    _receiptsCache.Add(receiptItem.ItemId);
                }
            }
            
            for (var i = 0; i < _requiredSlots.Length; i++)
            {
                if (i < _receiptsCache.Count)
                {
                    var itemId = _receiptsCache[i];
                    var hasCompAvailable = false;
                    if (_itemsCache.TryGetValue(itemId, out var itemCount))
                    {
                        if (itemCount > 0)
                        {
                            // Decrementing the count stops one stocked unit from satisfying two
                            // slots.
                            _itemsCache[itemId]--;
                            hasCompAvailable = true;
                        }
                    }

                    if (!hasCompAvailable)
                    {
                        HasCompsToCraft = false;
                    }

                    _requiredSlots[i].Initialize(itemId, hasCompAvailable);
                    _requiredSlots[i].gameObject.SetActive(true);

                }
                else
                {
                    _requiredSlots[i].gameObject.SetActive(false);
                }
            }
            
            _itemsCache.Clear();
        }
    }
}
