/*
 * Shows the player's vest store as a row of item slots sized to the vest's capacity, and turns
 * left clicks on slots into UseVestSlotCommand. Refresh rebuilds the grid and the slot
 * subscriptions. ManualUpdate moves the panel under the inventory screen while that screen is
 * showing and back under the dungeon HUD when it closes. The visible hint follows the input mode:
 * the slot number markers for keyboard modes, or the vest mode hotkey for a controller. It is
 * reapplied on every mode change and refresh. Slot numbers passed by callers are 1-based.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class VestPanel : MonoBehaviour
    {
        [SerializeField] private ItemGrid _vestGrid;
        [SerializeField] private Transform _vestIndexesRoot;
        [SerializeField] private Transform[] _vestIndexes;
        [SerializeField] private GameObject _vestModeHotkey;
        [SerializeField] private Image _selectedBorder;

        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly PlayerCommandQueue _playerCommandQueue;
        
        /// <summary>
        /// Slots whose Clicked event is hooked; a slot's index here plus one is the vest slot
        /// number sent in commands.
        /// </summary>
        private List<ItemSlot> _subscribedSlots = new List<ItemSlot>();
        /// <summary>
        /// Inventory visibility seen by the last ManualUpdate: 1 shown, 0 hidden, -1 unknown so the
        /// next call always applies a state.
        /// </summary>
        private int _isShowingInventory = -1;
        
        public void Refresh()
        {
            Player player = _creatures.Player;
            // Old handlers are removed first, so rebuilding the grid never leaves a slot
            // subscribed twice.
            UnsubscribeFromSlots();
            // An empty vest is hidden on the HUD but still drawn while the inventory screen is
            // showing.
            if (player.CreatureData.Inventory.VestStore.Empty && !UI.IsShowing<InventoryScreen>())
            {
                _vestGrid.gameObject.SetActive(false);
                _vestIndexesRoot.gameObject.SetActive(false);
                _selectedBorder.gameObject.SetActive(false);
                OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
                return;
            }
            
            _vestGrid.gameObject.SetActive(true);
            _vestGrid.Initialize(player.CreatureData.Inventory.VestStore);
            foreach (ItemSlot itemSlot in _vestGrid.AllVisibleSlots)
            {
                itemSlot.Clicked += ItemSlotOnClicked;
                _subscribedSlots.Add(itemSlot);
            }

            int maxCapacity = player.CreatureData.Inventory.VestStore.MaxCapacity;
            // Width of maxCapacity cells plus the gaps between them; e.g. 64-unit cells, 4-unit
            // spacing and capacity 3 give 64*3 + 2*4 = 200.
            float w = _vestGrid.CellsSize.x * maxCapacity + (maxCapacity - 1) * _vestGrid.Spacing.x;
            var temp = (RectTransform) _vestGrid.transform;
            temp.sizeDelta = new Vector2(w, temp.sizeDelta.y);

            for (int i = 0; i < _vestIndexes.Length; i++)
            {
                // Only the markers for slots the vest actually has are shown.
                _vestIndexes[i].gameObject.SetActive(i < maxCapacity);
            }
            
            if (UI.IsShowing<InventoryScreen>())
            {
                UI.Get<InventoryScreen>().RefreshVest();
            }
            
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        public void MakeFadeVestSlot(int slot, bool val)
        {
            // Callers pass 1-based slot numbers and the grid is 0-based; a slot the grid does not
            // return is ignored.
            var vestSlot = _vestGrid.GetActuallyVisibleSlot(slot - 1);
            if (vestSlot != null)
            {
                vestSlot.GetComponentInChildren<UseItemIconFader>(true).enabled = val;
            }
        }

        public void SetActiveVestModeHotkey(bool val)
        {
            _vestModeHotkey.gameObject.SetActive(val && SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.Controller);
        }

        public void SelectVestSlot(int slot, bool val)
        {
            var vestSlot = _vestGrid.GetActuallyVisibleSlot(slot - 1);
            if (vestSlot != null && val)
            {
                _selectedBorder.gameObject.SetActive(true);
                // The border is reparented onto the chosen slot with its local placement kept, so
                // it sits on that slot.
                _selectedBorder.transform.SetParent(vestSlot.transform, false);
            }
            else
            {
                _selectedBorder.gameObject.SetActive(false);
            }
        }

        public void ManualUpdate()
        {
            int val = UI.IsShowing<InventoryScreen>() ? 1 : 0;
            if (_isShowingInventory != val)
            {
                if (val == 1)
                {
                    _vestModeHotkey.gameObject.SetActive(false);
                    _vestIndexesRoot.gameObject.SetActive(false);
                    // Reparenting keeps the world position so the panel doesn't jump; the hints
                    // stay hidden while the inventory is showing.
                    transform.SetParent(UI.Get<InventoryScreen>().transform, true);
                }
                else
                {
                    transform.SetParent(UI.Get<DungeonHudScreen>().transform, true);
                    // Back on the HUD, Refresh reapplies the empty-vest hiding and the input-mode
                    // hints.
                    Refresh();
                }
                _isShowingInventory = val;
            }
        }

        private void OnEnable()
        {
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
            // Resetting to unknown makes the next ManualUpdate reapply the parenting after
            // re-enabling.
            _isShowingInventory = -1;
        }

        private void OnDisable()
        {
            // Only unsubscribes while the input controller instance still exists.
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= OnInputModeChanged;
            }
            
            UnsubscribeFromSlots();
        }

        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            bool isEmpty = _creatures.Player.CreatureData.Inventory.VestStore.Empty;
            bool showInventory = UI.IsShowing<InventoryScreen>();
            switch (inputMode)
            {
                case InputController.InputMode.KeyboardAndMouse:
                case InputController.InputMode.KeyboardOnly:
                    _vestModeHotkey.gameObject.SetActive(false);
                    _vestIndexesRoot.gameObject.SetActive(!isEmpty && !showInventory);
                    break;
                case InputController.InputMode.Controller:
                    _vestModeHotkey.gameObject.SetActive(!isEmpty && !showInventory);
                    _vestIndexesRoot.gameObject.SetActive(false);
                    break;
            }
        }

        private void UnsubscribeFromSlots()
        {
            foreach (var itemSlot in _subscribedSlots)
            {
                itemSlot.Clicked -= ItemSlotOnClicked;
            }
            _subscribedSlots.Clear();
        }

        private void ItemSlotOnClicked(ItemSlot itemSlot, PointerEventData eventData)
        {
            int id = _subscribedSlots.IndexOf(itemSlot);
            // A click counts only when it hits a subscribed slot with the left button, no player
            // command is pending, and UI.IsAnyShowing(typeof(DungeonHudScreen)) returns false.
            if (id != -1 && !UI.IsAnyShowing(typeof(DungeonHudScreen)) && eventData.button == PointerEventData.InputButton.Left && _playerCommandQueue.Empty)
            {
                _playerCommandQueue.Add(new UseVestSlotCommand(id + 1));
            }
        }
    }
}
