/*
 * Runs the arsenal screen, where ship cargo is exchanged with a mercenary's inventory. When the
 * ship's shuttle cargo department is active, it is also exchanged with the shuttle's storage.
 * Configure builds the tab set and applies item modifiers. DropItemInTab, Refresh and the
 * control-click handler then route each item move by tab type, and fall back to
 * ScreenWithShipCargo for other tabs. RefreshView redraws only whichever of the inventory and
 * shuttle views is active. OnDisable clears the tabs, so every opening has to go through Configure
 * again.
 */
using System.Collections.Generic;

using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class ArsenalScreen : ScreenWithShipCargo
    {
        [SerializeField] private ItemTabsView _inventoryTabsView;
        [SerializeField] private LocalizableLabel _inventoryCaption;
        [SerializeField] private GameObject _inventoryWindow;
        [SerializeField] private GameObject _vestGrid;
        [SerializeField] private NoPlayerInventoryView _inventoryView;
        [SerializeField] private ShuttleCargoInSpaceStorageView _shuttleCargoStorageView;
        [SerializeField] private CommonButton _backButton;

        [Inject(false)] private readonly MagnumProgression _magnumSpaceship;

        public void Configure(Mercenary mercenary, bool showShuttle)
        {
            _merc = mercenary;
            // The shuttle view starts hidden; it becomes visible only through Refresh for its tab.
            _shuttleCargoStorageView.gameObject.SetActive(false);
            // With no mercenary the factory is reset to neutral values: no stack bonus and
            // durability multipliers of 1. All inventory UI is hidden, leaving only the ship cargo
            // part of the screen.
            if (_merc == null)
            {
                SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(0);
                SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(1);
                SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(1);
                _inventoryWindow.SetActive(false);
                _inventoryView.gameObject.SetActive(false);
                _vestGrid.gameObject.SetActive(false);
            }
            else
            {
                SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(mercenary.CreatureData.ConsumablesStackBonus);
                SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(mercenary.CreatureData.WeaponDurabilityMult);
                SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(mercenary.CreatureData.ArmorDurabilityMult);
                _inventoryWindow.SetActive(true);
                _vestGrid.gameObject.SetActive(true);
                mercenary.CreatureData.Inventory.InitializeItemsOnFloor(this);

                // The shuttle tab needs both the active department and the caller's showShuttle
                // flag; the inventory tab is always added first.
                var isShuttleCargoEnabled = _magnumSpaceship.GetDepartment<ShuttleCargoDepartment>().IsActiveDepartment();

                _inventoryTabsView.AddTab(this, _inventoryView, TabType.Inventory);
                if (isShuttleCargoEnabled && showShuttle)
                {
                    _shuttleCargoStorageView.Initialize(_magnumSpaceship);
                    _inventoryTabsView.AddTab(this, _shuttleCargoStorageView, TabType.CargoShuttle);
                }

                _inventoryTabsView.SelectAndShowFirstTab();
                // The tab bar appears only when there is a choice: with just the inventory tab,
                // TabsCount is 1 and the bar is hidden.
                _inventoryTabsView.gameObject.SetActive(_inventoryTabsView.TabsCount > 1);
            }

            // These fixups run in both branches, after the factory has been set or reset.
            foreach (var storage in _magnumCargo.ShipCargo)
            {
                ItemInteractionSystem.FixStacksCount(storage);
                ItemInteractionSystem.FixItemDurability(storage);
            }

            ItemInteractionSystem.FixStacksCount(_magnumCargo.RecyclingStorage);
            ItemInteractionSystem.FixItemDurability(_magnumCargo.RecyclingStorage);
            Configure();
        }

        /// <summary>
        /// Returns true only when the item was taken by the chosen storage.
        /// </summary>
        public override bool DropItemInTab(BasePickupItem item, ItemTab tab)
        {
            if (tab.TabType == TabType.Inventory)
            {
                var isDropped = _merc.CreatureData.Inventory.TakeOrEquip(item, true);
                if (isDropped)
                {
                    RefreshView();
                    return true;
                }

                return false;
            }

            if (tab.TabType == TabType.CargoShuttle)
            {
                // A merge may absorb only part of a stack; the rest is then tried as a whole item
                // placed from CellPosition.Zero.
                var anyStackFull = false;
                if (ItemInteractionSystem.TryMergeIntoStorage(
                        _shuttleCargoStorageView.ShuttleStorage,
                        item,
                        _spaceTime,
                        out var isItemCompletelyAbsorbed
                    ))
                {
                    if (isItemCompletelyAbsorbed)
                    {
                        RefreshView();
                        return true;
                    }

                    anyStackFull = true;
                }

                if (_shuttleCargoStorageView.ShuttleStorage.TryPutItem(
                        item,
                        CellPosition.Zero
                    ))
                {
                    RefreshView();
                    return true;
                }

                // When a merge succeeded but the remainder found no room, the view is still
                // refreshed, because part of the item was merged, and false is returned.
                if (anyStackFull)
                {
                    RefreshView();
                }

                return false;
            }

            return base.DropItemInTab(item, tab);
        }

        public override void Refresh(bool show, ItemTab tab)
        {
            // Each tab type toggles its own view. When shown, the inventory view is re-initialised
            // for the current mercenary, and the shared caption is relabelled for that tab.
            if (tab.TabType == TabType.Inventory)
            {
                _inventoryView.gameObject.SetActive(show);
                if (show)
                {
                    _inventoryView.Initialize(_merc, Data.MercenaryProfiles.GetRecord(_merc.ProfileId));
                    _inventoryView.RefreshItemsList();
                    _inventoryCaption.ChangeLabel("ui.caption.inventory");
                }
            }
            else if (tab.TabType == TabType.CargoShuttle)
            {
                _shuttleCargoStorageView.gameObject.SetActive(show);
                if (show)
                {
                    _shuttleCargoStorageView.Initialize(_magnumSpaceship);
                    _inventoryCaption.ChangeLabel("ui.mapobject.spaceship.caption");
                }
            }
            else
            {
                base.Refresh(show, tab);
            }
        }

        public override void RefreshView()
        {
            base.RefreshView();
            // When the shuttle view is the active one, the vest is refreshed separately, because
            // the vest grid is not hidden when the inventory view is.
            if (_inventoryView.gameObject.activeSelf)
            {
                _inventoryView.RefreshItemsList();
            }
            else if (_shuttleCargoStorageView.gameObject.activeSelf)
            {
                _shuttleCargoStorageView.RefreshGrid();
                if (_merc != null)
                {
                    _inventoryView.RefreshVest(_merc.CreatureData.Inventory);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _backButton.OnClick += BackButtonOnClick;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Removes the tabs Configure added, so each Configure starts from an empty tab set.
            _inventoryTabsView.RemoveTabs();
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back(true);
        }

        /// <summary>
        /// Control-click quick transfer, which does nothing without a mercenary. Clicked equipment
        /// is unequipped, or sent to ship cargo if that fails. Ship cargo items go to whichever of
        /// the inventory or the shuttle is showing. Items from anywhere else go to ship cargo.
        /// </summary>
        protected override void DragControllerControlClickCallback(ItemSlot obj)
        {
            if (_merc == null)
            {
                return;
            }

            // IndexOf looks for the clicked storage among the mercenary's equipment slots; -1
            // means the item lives elsewhere.
            if (_merc.CreatureData.Inventory.Slots.IndexOf(obj.Storage) != -1)
            {
                var unequip = _merc.CreatureData.Inventory.Unequip(obj.Item);
                if (!unequip)
                {
                    // The item is held in a local before removal, so AddCargo gets the same object
                    // even if obj.Item changes once the item leaves its storage. The
                    // null-conditional skips Remove for an item with no storage.
                    var item = obj.Item;
                    obj.Item.Storage?.Remove(obj.Item);
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo, false);
                }
                else
                {
                    // Weapons play the equip sound and everything else the take-item sound; the
                    // branches below repeat the same choice.
                    if (obj.Item != null && obj.Item.Is<WeaponRecord>())
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem);
                    }
                }
            }
            else if (obj.Item.Storage.Source == ItemStorageSource.ShipCargo)
            {
                // The active view decides the destination: the visible inventory view means the
                // mercenary, otherwise the shuttle.
                if (_inventoryView.gameObject.activeSelf)
                {
                    if (_merc.CreatureData.Inventory.TakeOrEquip(obj.Item, true))
                    {
                        if (obj.Item != null && obj.Item.Is<WeaponRecord>())
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon, true);
                        }
                        else
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
                        }
                    }
                }
                else
                {
                    // Stackable items first merge into existing shuttle stacks. If that empties
                    // the item, the view refreshes here and the method returns early; otherwise
                    // the remainder falls through to TryPutItem.
                    if (obj.Item.IsStackable && ItemInteractionSystem.TryMergeIntoStorage(
                            _shuttleCargoStorageView.ShuttleStorage,
                            obj.Item,
                            _spaceTime,
                            out var emptyAfterMerge
                        ))
                    {
                        if (emptyAfterMerge)
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
                            RefreshView();
                            return;
                        }
                    }

                    if (_shuttleCargoStorageView.ShuttleStorage.TryPutItem(obj.Item, CellPosition.Zero))
                    {
                        if (obj.Item != null && obj.Item.Is<WeaponRecord>())
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon, true);
                        }
                        else
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
                        }
                    }
                }
            }
            else
            {
                // Items from any storage other than equipment slots and ship cargo go to the
                // active ship cargo.
                var item = obj.Item;
                obj.Item.Storage.Remove(obj.Item);
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo, false);
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
            }

            // Runs after every path except the early return above, which refreshes on its own.
            RefreshView();
        }
    }
}
