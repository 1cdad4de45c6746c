/*
 * Runs a ship-cargo inventory screen. Configure builds one tab per ship cargo storage, adds a
 * recycling tab when allowed, selects the first tab and points the shared drag controller's
 * callbacks at this component. A tab change arrives through Refresh, which swaps _activeShipCargo
 * and redraws through RefreshView. Many item moves, from clicks, context-menu commands and drops,
 * send items to cargo through MagnumCargoSystem.AddCargo and then redraw.
 * DragControllerShowContextMenuCallback stores the clicked slot in _contextMenuItemSlot, and
 * ContextMenuOnCmdSelected and ContextMenuOnSplitStackConfirmed later act on that slot's item.
 * OnDisable disables dragging, clears the mercenary and active storage and removes all tabs, so
 * Configure has to run again before the screen holds any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Tweening;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UI = MELLAFEN.UI;
#region PreserveOriginal

namespace MELLAFEN
{
    /// <summary>
    /// _merc is only read and cleared in this class, never assigned. With the base values of the
    /// Allow* properties, amputation, augmentation and implant commands are never offered. When
    /// _merc is null, the control-click callback is also cleared (see OnEnable).
    /// </summary>
    public class ScreenWithShipCargo : MonoBehaviour, IFloorItemsGetter, IItemTabTargetWindow, IProcessable
    {
        [SerializeField]
        private GameObject _cargoWindow;
        [SerializeField]
        protected ItemGrid _cargoItemGrid;
        [SerializeField]
        private TextMeshProUGUI _cargoCaption;
        [SerializeField]
        private ItemGridScroll _cargoScroll;
        [SerializeField]
        private ItemTabsView _tabsView;
        [SerializeField]
        private CommonButton _sortArsenalButton;
        [SerializeField]
        private CommonButton _manageTabButton;
        [SerializeField]
        protected CommonButton _recycleButton;
        [SerializeField]
        private GameObject _recycleInProgressBlock;
        [SerializeField]
        private TextMeshProUGUI _recycleInProgressText;
        /// <summary>
        /// When false, Configure adds no recycling tab, and _recyclingTab stays null.
        /// </summary>
        [SerializeField] private bool _showResycleTab = true;
        
        [Inject(false)] protected readonly SpaceTime _spaceTime;
        [Inject(false)] protected readonly Factions _factions;
        [Inject(false)] protected readonly MagnumCargo _magnumCargo;
        /// <summary>
        /// This class reads only its department flags and passes it to the recycling and
        /// augmentation systems.
        /// </summary>
        [Inject(false)] protected readonly MagnumProgression apc;
        [Inject(false)] protected readonly MagnumProjects _magnumProjects;
        [Inject(false)] protected readonly Mercenaries _mercenaries;
        [Inject(false)] protected readonly ItemsPrices _itemsPrices;
        [Inject(false)] protected readonly Statistics _statistics;
        [Inject(false)] protected readonly Difficulty _difficulty;
        [Inject(false)] protected readonly PerkFactory _perkFactory;
        /// <summary>
        /// May be null. In that case the context menu skips every mercenary-specific command, and
        /// control-click returns at once. OnDisable resets it.
        /// </summary>
        protected Mercenary _merc;
        /// <summary>
        /// Storage behind the selected tab. It is either an entry of _magnumCargo.ShipCargo or the
        /// recycling storage. GetActiveCargoTab returns null for the recycling storage because that
        /// storage is not in ShipCargo.
        /// </summary>
        protected ItemStorage _activeShipCargo;
        /// <summary>
        /// Only read here, by the RemoveAugmentation and RemoveImplants commands, to get the wound
        /// slot id.
        /// </summary>
        protected WoundSlot _contextMenuWoundSlot;
        /// <summary>
        /// Kept so RefreshView can switch this tab to the in-progress type once recycling starts
        /// after Configure.
        /// </summary>
        private ItemTab _recyclingTab;
        /// <summary>
        /// Slot the last context menu was opened on. The command and split handlers read its
        /// current Item when they run, not the item that was there when the menu opened.
        /// </summary>
        private ItemSlot _contextMenuItemSlot;
        
        protected virtual bool AllowAmputation => false;
        protected virtual bool AllowAugmentation => false;
        protected virtual bool AllowClickWithoutMerc => false;
        
        /// <summary>
        /// Precondition: ShipCargo holds at least one storage, because index 0 becomes the initial
        /// active storage. Tabs are added in ShipCargo order, and the optional recycling tab is
        /// added after all of them.
        /// </summary>
        public void Configure()
        {
            // ShipCargo[0] is also the fallback target for drops outside the grid while recycling
            // runs.
            _activeShipCargo = _magnumCargo.ShipCargo[0]; 
            foreach (ItemStorage shipCargo in _magnumCargo.ShipCargo)
            {
                _tabsView.AddTab(this, shipCargo, TabType.Nymeric);
            }

            if (_showResycleTab)
            {
                // The recycling tab needs both the inspector flag and this department flag. Its
                // type reflects whether recycling was already running when the screen was
                // configured.
                if (apc.HasStoreConstructorDepartment)
                {
                    TabType tabType = _magnumCargo.RecyclingInProgress ? TabType.RecycleInProgress : TabType.RecycleFinished;
                    _recyclingTab = _tabsView.AddTab(this, _magnumCargo.RecyclingStorage, tabType);
                }
            }

            // Selection happens only after every tab exists, so the first tab is the first ship
            // cargo storage.
            _tabsView.SelectAndShowFirstTab();
            DragController drag = UI.Drag;
            // The mercenary passed here may be null. The callbacks below route drag outcomes, such
            // as redraws, outside drops, control-clicks, context menus and shift-clicks, back into
            // this screen.
            drag.Enable(_spaceTime, _merc, _perkFactory, DragReloadMode.AllWeapons);
            drag.SetRefreshCallback(RefreshView);
            drag.SetDropOutsideCallback(DragControllerDropOutsideCallback);
            drag.SetControlClickCallback(DragControllerControlClickCallback);
            drag.SetShowContextMenuCallback(DragControllerShowContextMenuCallback);
            drag.SetShiftClickToStorageCallback(DragControllerShiftClickToStorageCallback);
            drag.SetShiftClickToTabCallback(DragControllerShiftClickToTabCallback);
            // The tooltip mercenary is set only when there is one, and OnDisable releases it.
            if(_merc != null) SingletonMonoBehaviour<TooltipFactory>.Instance.SetCurrentMercenary(_merc);
        }

        public void Hide()
        {
        }

        /// <summary>
        /// Only show=true acts, so a hide notification leaves _activeShipCargo unchanged. The
        /// scroll is reset to the top (normalized 1) after each tab switch.
        /// </summary>
        public virtual void Refresh(bool show, ItemTab tab)
        {
            if (show)
            {
                _activeShipCargo = tab.Content as ItemStorage;
                RefreshView();
                _cargoScroll.VerticalNormalizedPosition = 1f;
            }
        }

        /// <summary>
        /// The item is first offered starting at the top-left cell. If TryPutItem fails, the
        /// storage grows by one row and the item is added with reshuffling. The method returns true
        /// in every case, so the drop is always reported as accepted.
        /// </summary>
        public virtual bool DropItemInTab(BasePickupItem item, ItemTab itemTab)
        {
            ItemStorage storage = itemTab.Content as ItemStorage;
            if (!storage.TryPutItem(item, CellPosition.Zero))
            {
                storage.ExpandHeight(1);
                storage.AddItemAndReshuffleOptional(item);
            }
            RefreshView();
            return true;
        }

        /// <summary>
        /// Sets interruptProcessing to true only when a hotkey was acted on. Each check returns on
        /// its first match, so at most one tab action happens per call, and select keys are checked
        /// before drop keys.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;

            InputController input = SingletonMonoBehaviour<InputController>.Instance;
            // A select key counts as handled even when TrySelectTabByIndex finds no tab at that
            // index.
            if (input.IsKeyDown("Arsenal_GoToTab1"))
            {
                _tabsView.TrySelectTabByIndex(1);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab2"))
            {
                _tabsView.TrySelectTabByIndex(2);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab3"))
            {
                _tabsView.TrySelectTabByIndex(3);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab4"))
            {
                _tabsView.TrySelectTabByIndex(4);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab5"))
            {
                _tabsView.TrySelectTabByIndex(5);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab6"))
            {
                _tabsView.TrySelectTabByIndex(6);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab7"))
            {
                _tabsView.TrySelectTabByIndex(7);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Arsenal_GoToTab8"))
            {
                _tabsView.TrySelectTabByIndex(8);
                interruptProcessing = true;
                return;
            }

            DragController drag = UI.Drag;
            // Drop-to-tab keys apply only while an item is being dragged. Unlike the select keys,
            // a drop key with no tab at its index is not treated as handled, and checking moves on
            // to the next key.
            if (drag.IsDragging && drag.DraggableItem != null)
            {
                if (input.IsKeyDown("Arsenal_DropToTab1"))
                {
                    if (_tabsView.TryGetTab(1, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab2"))
                {
                    if (_tabsView.TryGetTab(2, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab3"))
                {
                    if (_tabsView.TryGetTab(3, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab4"))
                {
                    if (_tabsView.TryGetTab(4, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab5"))
                {
                    if (_tabsView.TryGetTab(5, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab6"))
                {
                    if (_tabsView.TryGetTab(6, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab7"))
                {
                    if (_tabsView.TryGetTab(7, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }

                if (input.IsKeyDown("Arsenal_DropToTab8"))
                {
                    if (_tabsView.TryGetTab(8, out ItemTab itemTab))
                    {
                        drag.DragToTab(itemTab);
                        interruptProcessing = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Button handlers are attached once for the component's lifetime. The manage-tab button is
        /// optional, so it is null-checked.
        /// </summary>
        protected virtual void Awake()
        {
            _sortArsenalButton.OnClick += SortArsenalButtonOnClick;
            if (_manageTabButton != null) _manageTabButton.OnClick += ManageTabButtonOnClick;
            _recycleButton.OnClick += RecycleButtonOnClick;
        }
        
        /// <summary>
        /// The context-menu subscriptions made here are removed in OnDisable.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_cargoWindow != null)
            {
                _cargoWindow.SetActive(true);
            }

            UI.Get<CommonContextMenu>().OnCmdSelected += ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnSplitStackConfirmed += ContextMenuOnSplitStackConfirmed;
            DragController stateDrag = UI.Drag;
            // Without a mercenary there is nothing to equip to, so the control-click callback is
            // cleared unless a subclass allows clicks without one. If Configure runs after this,
            // it registers the callback again.
            if(_merc == null && !AllowClickWithoutMerc) stateDrag.SetControlClickCallback(null);
            
            // The view scrolls to the top and navigation focus moves to the top-left visible slot,
            // so navigation starts inside the grid.
            if(_cargoItemGrid.ItemGridScroll != null) _cargoItemGrid.ItemGridScroll.VerticalNormalizedPosition = 1f;
            ItemSlot slot = _cargoItemGrid.GetLeftUpperVisibleSlot();
            if (slot != null)
            {
                UI.Navigation.Select(slot.transform.GetCenterPosition());
            }
        }
        
        /// <summary>
        /// Resets all per-session state. Removing the tabs here lets the next Configure add them
        /// again without duplicates.
        /// </summary>
        protected virtual void OnDisable()
        {
            UI.Drag.Disable();
            SingletonMonoBehaviour<TooltipFactory>.Instance.ReleaseCurrentMercenary(_merc);
            // Null-conditional because the screen can run without a mercenary.
            _merc?.CreatureData.Inventory.InitializeItemsOnFloor(null);
            _merc = null;
            _activeShipCargo = null;
            
            _tabsView.RemoveTabs();
            UI.Get<CommonContextMenu>().OnCmdSelected -= ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnSplitStackConfirmed -= ContextMenuOnSplitStackConfirmed;
        }
        
        /// <summary>
        /// Hides the cargo window while ManageCargoTabScreen is showing.
        /// </summary>
        protected virtual void Update()
        {
            if (_cargoWindow != null)
            {
                // activeSelf is read before SetActive so the hidden-to-shown transition can be
                // detected. RefreshView runs only on that frame, not on every frame.
                bool wasShow = _cargoWindow.gameObject.activeSelf;
                bool showCargo = !UI.IsShowing<ManageCargoTabScreen>();
                _cargoWindow.SetActive(showCargo);
                if (showCargo && !wasShow)
                {
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Empties the active storage and feeds each item back through MagnumCargoSystem.AddCargo,
        /// then sorts the active storage. For the recycling storage (no tab) or a tab with
        /// IncludeToSort set, includeToSort stays true and no fallback storage is given. For a tab
        /// excluded from sorting, the active storage itself is passed as the fallback target.
        /// </summary>
        private void SortArsenalButtonOnClick(CommonButton obj, int clickCount)
        {
            // Items are copied into a pooled list first because RemoveAllItems clears the
            // collection they came from. The list is released at the end.
            List<BasePickupItem> list = CollectionPool<List<BasePickupItem>, BasePickupItem>.Get();
            list.AddRange(_activeShipCargo.Items);
            _activeShipCargo.RemoveAllItems();
            bool includeToSort = true;

            MagnumCargoTab tab = GetActiveCargoTab(out _);
            ItemStorage putItemsToThisStorageIfCantAdd = null;
            if (tab != null)
            {
                includeToSort = tab.IncludeToSort;
                if (!includeToSort) putItemsToThisStorageIfCantAdd = _activeShipCargo;
            }
            
            foreach (BasePickupItem pickupItem in list)
            {
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, pickupItem, putItemsToThisStorageIfCantAdd, false, includeToSort);
            }

            // Only the active storage is sorted, and only after every item has been re-added.
            _activeShipCargo.SortWithExpandByTypeAndName(_spaceTime);
            RefreshView();
            CollectionPool<List<BasePickupItem>, BasePickupItem>.Release(list);
        }

        /// <summary>
        /// Returns without doing anything for the recycling storage, which has no MagnumCargoTab.
        /// Update keeps the cargo window hidden while the opened screen shows and redraws when that
        /// screen closes.
        /// </summary>
        private void ManageTabButtonOnClick(CommonButton obj, int clickCount)
        {
            int tabIndex;
            MagnumCargoTab tab = GetActiveCargoTab(out tabIndex);
            if (tab == null) return;

            _cargoWindow.SetActive(false);

            UI.Chain<ManageCargoTabScreen>().AttachToGroup(GetType()).SetBackOnBackgroundClick().Invoke(v =>
            {
                v.Configure(tab, tabIndex, _cargoWindow.transform as RectTransform);
            }).Show();
        }

        /// <summary>
        /// ShipCargo and Tabs are parallel lists, so the tab for storage i is Tabs[i]. For example,
        /// with three ship storages and the second one active, index is 1 and Tabs[1] is returned.
        /// When the active storage is not in ShipCargo, such as the recycling storage, index is -1
        /// and the result is null.
        /// </summary>
        private MagnumCargoTab GetActiveCargoTab(out int index)
        {
            index = _magnumCargo.ShipCargo.IndexOf(_activeShipCargo);
            if (index == -1) return null;
            return _magnumCargo.Tabs[index];
        }
        
        /// <summary>
        /// The redraw that follows shows the in-progress block if recycling actually started.
        /// </summary>
        protected void RecycleButtonOnClick(CommonButton obj, int clickCount)
        {
            MagnumCargoSystem.StartRecycle(_magnumCargo, apc, _spaceTime);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.RecycleStart);
            RefreshView();
        }

        /// <summary>
        /// Quick transfer, chosen by the clicked slot's storage. If it is one of the mercenary's
        /// inventory slots, the item is unequipped, and if that fails it is moved into cargo. If it
        /// is a ship cargo storage, TakeOrEquip is used. Any other storage sends the item straight
        /// to cargo.
        /// </summary>
        protected virtual void DragControllerControlClickCallback(ItemSlot obj)
        {
            if (_merc == null) return;
            if (_merc.CreatureData.Inventory.Slots.IndexOf(obj.Storage) != -1)
            {
                bool unequip = _merc.CreatureData.Inventory.Unequip(obj.Item);
                if (!unequip)
                {
                    BasePickupItem pickupItem = obj.Item;
                    // item can try to return to previous storage
                    if (pickupItem.Storage != null) pickupItem.Storage.Remove(obj.Item);
                    // When Unequip fails, the item is pulled out of its storage and sent to cargo,
                    // with the active storage as the fallback target.
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, pickupItem, _activeShipCargo);
                }
                else if (obj.Item != null && obj.Item.Is<WeaponRecord>())
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon, true);
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
                }
            }
            else if (obj.Item.Storage.Source == ItemStorageSource.ShipCargo)
            {
                // When TakeOrEquip fails, no sound plays and the item stays where it was.
                bool equipped = _merc.CreatureData.Inventory.TakeOrEquip(obj.Item);
                if (equipped)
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
            else//put to cargo
            {
                BasePickupItem pickupItem = obj.Item;
                // The item is removed from its current storage before AddCargo receives it.
                obj.Item.Storage.Remove(obj.Item);
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, pickupItem, _activeShipCargo);
            }
            // The redraw runs in every branch, including failed takes.
            RefreshView();
        }

        /// <summary>
        /// Moves every item in source whose Id matches into target, starting the search at the
        /// top-left cell. It returns at once when source is null or is the target. Matches are
        /// gathered first so source.Items is not enumerated while items move. A failed TryPutItem
        /// is ignored, and unlike the tab variant, nothing is expanded here.
        /// </summary>
        private void DragControllerShiftClickToStorageCallback(string itemId, ItemStorage source, ItemStorage target)
        {
            if (source == null || source == target) return;
            List<BasePickupItem> items = new List<BasePickupItem>();
            foreach (BasePickupItem basePickupItem in source.Items)
            {
                if (basePickupItem.Id.Equals(itemId))
                {
                    items.Add(basePickupItem);
                }
            }
            foreach (BasePickupItem item in items)
            {
                target.TryPutItem(item, CellPosition.Zero);
            }
        }

        /// <summary>
        /// Same as the storage variant, except that each item that fails to fit grows target by one
        /// row and is then added with reshuffling. For example, with 3 matching items and room for
        /// 1, each of the other 2 triggers ExpandHeight(1) before it is added.
        /// </summary>
        private void DragControllerShiftClickToTabCallback(string itemId, ItemStorage source, ItemTab itemTab)
        {
            if (source == null) return;
            ItemStorage target = itemTab.Content as ItemStorage;
            if (target == source) return;
            
            List<BasePickupItem> items = new List<BasePickupItem>();
            foreach (BasePickupItem basePickupItem in source.Items)
            {
                if (basePickupItem.Id.Equals(itemId))
                {
                    items.Add(basePickupItem);
                }
            }
            foreach (BasePickupItem item in items)
            {
                if (!target.TryPutItem(item, CellPosition.Zero))
                {
                    target.ExpandHeight(1);
                    target.AddItemAndReshuffleOptional(item);
                }
            }
        }

        /// <summary>
        /// Items dropped outside any grid go to the active storage, which grows to fit them. While
        /// recycling runs, the recycling storage's grid is hidden (see RefreshView), so they go to
        /// the first ship cargo storage instead.
        /// </summary>
        private void DragControllerDropOutsideCallback(BasePickupItem item)
        {
            ItemStorage targetStorage = _activeShipCargo;
            if (_activeShipCargo == _magnumCargo.RecyclingStorage && _magnumCargo.RecyclingInProgress)
            {
                targetStorage = _magnumCargo.ShipCargo[0];
            }
            targetStorage.ExpandHeightAndPutItem(item);
        }

        /// <summary>
        /// Rebuilds the grid and sets the caption and recycle controls for one of three states.
        /// First, the recycling storage while recycling runs: grid hidden and remaining time shown.
        /// Second, the recycling storage when idle: grid shown, and the recycle button only when an
        /// item can be transformed. Third, a ship cargo tab: caption from the tab, recycle controls
        /// hidden.
        /// </summary>
        public virtual void RefreshView()
        {
            // Re-enabled on every call because the in-progress branch may have hidden the grid
            // earlier.
            _cargoItemGrid.gameObject.SetActive(true);

            _cargoItemGrid.Initialize(_activeShipCargo);
            
            bool isRecyclingStorage = _activeShipCargo == _magnumCargo.RecyclingStorage;
            // Tab management is disabled for the recycling storage because it has no
            // MagnumCargoTab.
            if(_manageTabButton != null) _manageTabButton.SetInteractable(!isRecyclingStorage);
            if (isRecyclingStorage)
            {
                _cargoCaption.text = FormatHelper.ColorFirstLetter(Localization.Get("mgperk.store_constructor_department.name"), Colors.White);
                Localization.ActualizeFontAndSize(_cargoCaption, TextContext.WindowCaption);
                if (_magnumCargo.RecyclingInProgress)
                {
                    _cargoItemGrid.gameObject.SetActive(false);
                    _recycleInProgressBlock.gameObject.SetActive(true);
                    _recycleButton.gameObject.SetActive(false);
                    // The tab type is updated here because recycling may have started after
                    // Configure chose it.
                    _recyclingTab.ConfigureTabType(TabType.RecycleInProgress);
                    _recyclingTab.RefreshVisual(true);
                    // Remaining time is the finish time minus the current space time. For example,
                    // a finish 30 hours ahead gives a TimeSpan of 1 day 6 hours, which
                    // ToLocalizedDaysAndHours then formats.
                    TimeSpan time = _magnumCargo.FinishRecycling - _spaceTime.Time;
                    string s = Localization.Get("ui.magnum.recycling_now") + Environment.NewLine +
                               FormatHelper.WrapInColor(FormatHelper.ToLocalizedDaysAndHours(time), Colors.Yellow);
                    _recycleInProgressText.text = s;
                    Localization.ActualizeFontAndSize(_recycleInProgressText, TextContext.None);
                }
                else
                {
                    _recycleInProgressBlock.gameObject.SetActive(false);
                    
                    // The button appears when at least one item has a transformation record, the
                    // same test the context menu uses for disassembly. An empty storage hides it.
                    bool activateRecycleButton = false;
                    foreach (BasePickupItem basePickupItem in _activeShipCargo.Items)
                    {
                        if (Data.ItemTransformation.GetRecord(basePickupItem.Id) != null)
                        {
                            activateRecycleButton = true;
                            break;
                        }
                    }
                    _recycleButton.gameObject.SetActive(activateRecycleButton);
                }
            }
            else
            {
                int index;
                MagnumCargoTab tab = GetActiveCargoTab(out index);
                // An unnamed tab falls back to a localized key numbered from 1. For example, index
                // 0 uses ui.magnum.cargo1 and index 2 uses ui.magnum.cargo3.
                if(string.IsNullOrEmpty(tab.Name))
                    _cargoCaption.text = FormatHelper.ColorFirstLetter(Localization.Get($"ui.magnum.cargo{index + 1}"), Colors.White);
                else
                    _cargoCaption.text = FormatHelper.ColorFirstLetter(tab.Name, Colors.White);
                Localization.ActualizeFontAndSize(_cargoCaption, TextContext.WindowCaption);
                _recycleInProgressBlock.gameObject.SetActive(false);
                _recycleButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns null between OnDisable and the next Configure or tab Refresh.
        /// </summary>
        public ItemStorage GetActualFloorItems()
        {
            return _activeShipCargo;
        }

        private void WoundSlotShowContextMenuCallback(WoundSlot obj)
        {
        }

        /// <summary>
        /// Builds the context menu for the clicked item. Every added command increments cmdsCount,
        /// and the menu opens only if at least one was added. The slot is remembered so
        /// ContextMenuOnCmdSelected knows which item to act on.
        /// </summary>
        private void DragControllerShowContextMenuCallback(ItemSlot obj)
        {
            BasePickupItem item = obj.Item;
            int cmdsCount = 0;
            bool sharedTakeCommand = false;
            CommonContextMenu contextMenu = UI.Get<CommonContextMenu>();
            // Items in floor, object or ship cargo storages get Take. For other sources, the
            // mercenary branch below offers Equip or Unequip instead.
            bool showTakeCommand = item.Storage.Source == ItemStorageSource.Floor ||
                                   item.Storage.Source == ItemStorageSource.Object || 
                                   item.Storage.Source == ItemStorageSource.ShipCargo;
            
            _contextMenuItemSlot = obj;
            // Outside keyboard-and-mouse mode, Take is always added first, even without a
            // mercenary. sharedTakeCommand stops the mercenary branch from adding it a second
            // time.
            if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                sharedTakeCommand = true;
                cmdsCount++;
                contextMenu.SetupCommand(
                    Localization.Get($"ui.context.{ContextMenuCommand.Take}"),
                    (int) ContextMenuCommand.Take);
            }

            if (item.Is<RepairRecord>()) SetupCmd(ContextMenuCommand.Repair);
            if (_merc != null)
            {
                // Augment and Implant appear only when the subclass allows augmentation. They are
                // non-interactable unless HasProgressToInstall returns true.
                if (item.Is<AugmentationRecord>() && AllowAugmentation) SetupCmd(ContextMenuCommand.Augment, AugmentationSystem.HasProgressToInstall(apc, item));
                if (item.Is<ImplantRecord>() && AllowAugmentation) SetupCmd(ContextMenuCommand.Implant, AugmentationSystem.HasProgressToInstall(apc, item));
                // ApplySkull is offered only to a mercenary without an ultimate. RemoveSkull, for
                // a device with a BreakPact use effect, is offered only to one that has an
                // ultimate.
                if (item.Is<SkullRecord>() && !_merc.CreatureData.HasUltimate) SetupCmd(ContextMenuCommand.ApplySkull);
                if (item.Is<ExpGainerRecord>()) SetupCmd(ContextMenuCommand.Use);
                if (item.Is<ConsumableRecord>())
                {
                    ItemClass itemClass = item.Record<ConsumableRecord>().ItemClass;
                    if (itemClass == ItemClass.Food || itemClass == ItemClass.Drink || itemClass == ItemClass.Alcohol)
                        SetupCmd(ContextMenuCommand.Eat);
                }
                if (item.Is<DeviceRecord>() && item.Record<DeviceRecord>().UseEffect.ContainsKey("BreakPact") && _merc.CreatureData.HasUltimate)
                {
                    SetupCmd(ContextMenuCommand.RemoveSkull);
                }

                if (showTakeCommand)
                {
                    if (!sharedTakeCommand) SetupCmd(ContextMenuCommand.Take);
                    // Takeable armor pieces also get Equip. Takeable weapons get only Take here.
                    if (item.Is<ArmorRecord>() || item.Is<VestRecord>() || item.Is<HelmetRecord>() || item.Is<BackpackRecord>() || item.Is<BootsRecord>() || item.Is<LeggingsRecord>())
                    {
                        SetupCmd(ContextMenuCommand.Equip);
                    }
                }
                else
                {
                    if (item.Is<WeaponRecord>() || item.Is<ArmorRecord>() || item.Is<VestRecord>() || item.Is<HelmetRecord>() || item.Is<BackpackRecord>() || item.Is<LeggingsRecord>() || item.Is<BootsRecord>())
                    {
                        // Items already in an equipment-slot storage get Unequip, and all others
                        // get Equip.
                        switch (item.Storage.Source)
                        {
                            case ItemStorageSource.WeaponSlot:
                            case ItemStorageSource.ArmorSlot:
                            case ItemStorageSource.VestSlot:
                            case ItemStorageSource.HelmetSlot:
                            case ItemStorageSource.BackpackSlot:
                            case ItemStorageSource.LeggingsSlot:
                            case ItemStorageSource.BootsSlot:
                                SetupCmd(ContextMenuCommand.Unequip);
                                break;
                            default:
                                if(item.Storage.Source != ItemStorageSource.WeaponSlot) SetupCmd(ContextMenuCommand.Equip);
                                break;
                        }
                    }
                }
            }
            
            // itemBreak is used below for both the weapon commands and the disassembly check.
            WeaponComponent weaponComponent = item.Comp<WeaponComponent>();
            BreakableItemComponent itemBreak = item.Comp<BreakableItemComponent>();
            DatadiskComponent datadiskComponent = item.Comp<DatadiskComponent>();
            // A datadisk is offered for unlock only when its target is not yet in the unlocked
            // list that matches its UnlockType. Other unlock types always count as not open.
            // Production items that are augmentations or implants also need the augmentations
            // department, otherwise the command is shown non-interactable.
            if (datadiskComponent != null)
            {
                bool isDatadiskOpen = false;
                DatadiskRecord datadiskRecord = item.Record<DatadiskRecord>();
                Mercenaries mercenaries = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Mercenaries>();
                MagnumCargo magnumCargo = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<MagnumCargo>();
                bool requireAugDept = false;
                switch (datadiskRecord.UnlockType)
                {
                    case DatadiskUnlockType.Mercenary: 
                        isDatadiskOpen = mercenaries.UnlockedMercenaries.IndexOf(datadiskComponent.UnlockId) != -1;
                        break;
                    case DatadiskUnlockType.MercenaryClass:
                        isDatadiskOpen = mercenaries.UnlockedClasses.IndexOf(datadiskComponent.UnlockId) != -1;
                        break;
                    case DatadiskUnlockType.ProductionItem:
                        isDatadiskOpen = magnumCargo.UnlockedProductionItems.IndexOf(datadiskComponent.UnlockId) != -1;
                        if (Data.Items.GetSimpleRecord<AugmentationRecord>(datadiskComponent.UnlockId) != null || 
                            Data.Items.GetSimpleRecord<ImplantRecord>(datadiskComponent.UnlockId) != null)requireAugDept = true;
                        break;
                }
                if (!isDatadiskOpen) SetupCmd(ContextMenuCommand.UnlockDatadisk, !requireAugDept || apc.HasAugmentationsDepartment);
            }
            if (weaponComponent != null)
            {
                // Reload needs a weapon that reports NeedReload, is not broken, and does not lie
                // on the floor or in an object.
                if (weaponComponent.NeedReload && !itemBreak.IsBroken && item.Storage.Source != ItemStorageSource.Floor && item.Storage.Source != ItemStorageSource.Object)
                {
                    SetupCmd(ContextMenuCommand.Reload);
                }

                // UnloadAmmo appears only for ammo-using, non-self-charging weapons that hold at
                // least one round.
                if (!weaponComponent.IsSelfcharging && weaponComponent.RequireAmmo && weaponComponent.CurrentAmmo > 0)
                {
                    SetupCmd(ContextMenuCommand.UnloadAmmo);
                }

                WeaponRecord weaponRecord = item.Record<WeaponRecord>();
                // Amputate requires subclass permission, a record that allows melee amputation,
                // and an unbroken weapon.
                if (AllowAmputation && weaponRecord.MeleeCanAmputate && !itemBreak.IsBroken)
                {
                    SetupCmd(ContextMenuCommand.Amputate);
                }
            }

            // Split counts toward cmdsCount but is added through AddSplitStacksCommand rather than
            // SetupCmd. Its result arrives in ContextMenuOnSplitStackConfirmed.
            if (item.IsStackable && item.StackCount > 1)
            {
                cmdsCount++;
                contextMenu.AddSplitStacksCommand(item);
            }
            // Disassembly requires a transformation record and an item that is unbroken or has no
            // BreakableItemComponent. Stacks above 1 get both a one-unit and an all-units option,
            // while single items get plain Disassemble.
            if (Data.ItemTransformation.GetRecord(item.Id) != null)
            {
                if (itemBreak == null || !itemBreak.IsBroken)
                {
                    if (item.IsStackable && item.StackCount > 1)
                    {
                        SetupCmd(ContextMenuCommand.DisassembleX1);
                        SetupCmd(ContextMenuCommand.DisassembleAll);
                    }
                    else
                    {
                        SetupCmd(ContextMenuCommand.Disassemble);
                    }
                }
            }

            // Drop is offered for anything not already in ship cargo, and its handler moves the
            // item into the active cargo.
            if (item.Storage.Source != ItemStorageSource.ShipCargo)
            {
                SetupCmd(ContextMenuCommand.Drop);
            }

            // Sometimes no menu opens. Example: keyboard-and-mouse mode, no mercenary, and a
            // single non-weapon, non-datadisk ship-cargo item with no repair or transformation
            // record adds nothing, so cmdsCount stays 0.
            if (cmdsCount > 0)
            {
                UI.Chain<CommonContextMenu>().Show().SetBackgroundOrder(-1).SetBackOnBackgroundClick();
            }
            
            // Labels each command from the ui.context key named after the enum value. The enum's
            // int value becomes the bind value passed back to ContextMenuOnCmdSelected.
            void SetupCmd(ContextMenuCommand command, bool interactable = true)
            {
                cmdsCount++;
                contextMenu.SetupCommand(Localization.Get($"ui.context.{command.ToString()}"), (int)command, interactable);
            }
        }
        
        /// <summary>
        /// Runs the chosen command against the remembered slot's current item. Every path ends with
        /// RefreshView.
        /// </summary>
        private void ContextMenuOnCmdSelected(int bindValue)
        {
            BasePickupItem item = null;
            
            // item stays null when no slot has been remembered.
            if(_contextMenuItemSlot != null) item = _contextMenuItemSlot.Item;

            ContextMenuCommand command = (ContextMenuCommand) bindValue;
            switch (command)
            {
                case ContextMenuCommand.Use:
                    if (item.Is<ExpGainerRecord>())
                    {
                        // The local handler is subscribed only around UseExpGainer, so perk
                        // level-ups caused by this item raise notifications. It is removed right
                        // after so it does not stay attached to the mercenary.
                        void MercOnOnPerkLevelUp(PerkRecord obj)
                        {
                            UI.Staff.NotificationPanel.AddPerkLevelUpNotify(obj);
                        }

                        _merc.OnPerkLevelUp += MercOnOnPerkLevelUp;
                        if (!ItemInteractionSystem.UseExpGainer(item, _merc, _perkFactory))
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                        }

                        _merc.OnPerkLevelUp -= MercOnOnPerkLevelUp;
                    }
                    break;
                case ContextMenuCommand.Drop:
                    // Moves the item into cargo, with the active storage as the fallback target.
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo);
                    break;
                case ContextMenuCommand.Repair:
                    UI.Drag.StartRepairMode(_contextMenuItemSlot);
                    break;
                case ContextMenuCommand.Unequip:
                    // A small temporary ship-cargo storage (built with 2, 1) receives the
                    // unequipped item. If anything lands there, storage.First is forwarded to
                    // cargo.
                    ItemStorage storage = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
                    _merc.CreatureData.Inventory.Unequip(item, storage);
                    if (!storage.Empty)
                    {
                        MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, storage.First, _activeShipCargo);
                    }
                    break;
                case ContextMenuCommand.Take:
                    // With no mercenary, or when TakeOrEquip returns false, the empty-attack sound
                    // plays instead.
                    if (_merc != null && _merc.CreatureData.Inventory.TakeOrEquip(item))
                    {
                        if (item.Is<WeaponRecord>())
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon, true);
                        }
                        else
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true);
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, true);
                    }
                    break;
                case ContextMenuCommand.Take_To_Drag:
                    UI.Drag.ManualStartDrag(_contextMenuItemSlot);
                    break;
                case ContextMenuCommand.Equip:
                    // Equip may place an item into storage2. Its first item is forwarded to cargo
                    // whether or not Equip succeeded, and the sound depends on success and on
                    // whether the item is a weapon.
                    ItemStorage storage2 = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
                    if (_merc.CreatureData.Inventory.Equip(item, storage2))
                    {
                        if (item.Is<WeaponRecord>())
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EquipWeapon);
                        }
                        else
                        {
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem);
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                    }
                    if (!storage2.Empty)
                    {
                        MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, storage2.First, _activeShipCargo);
                    }
                    break;
                case ContextMenuCommand.Reload:
                    // Ammo sources are the mercenary's storages plus the active storage, except
                    // for the recycling storage while recycling runs. Weapon reload is tried
                    // before launcher reload, and if neither can reload, the empty-attack sound
                    // plays.
                    List<ItemStorage> list = new List<ItemStorage>();
                    if (_merc != null)
                    {
                        list.AddRange(_merc.CreatureData.Inventory.Storages);
                    }

                    if (_activeShipCargo != _magnumCargo.RecyclingStorage || !_magnumCargo.RecyclingInProgress)
                    {
                        list.Add(_activeShipCargo);   
                    }

                    if (ReloadWeaponSystem.CanReload(null, item, list))
                    {
                        ReloadWeaponSystem.Reload(item, list, out _);
                        WeaponDescriptor weapon = item.View<WeaponDescriptor>();
                        // The reload sound plays at this screen's transform position.
                        SingletonMonoBehaviour<SoundController>.Instance.PlaySound(transform.position, weapon.RandomReloadSoundBank);
                    }else if (ReloadLauncherSystem.CanReload(null, item, list))
                    {
                        ReloadLauncherSystem.Reload(item, list, out _);
                        WeaponDescriptor weapon = item.View<WeaponDescriptor>();
                        SingletonMonoBehaviour<SoundController>.Instance.PlaySound(transform.position, weapon.RandomReloadSoundBank);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                    }
                    break;
                case ContextMenuCommand.UnlockDatadisk:
                    ItemInteractionSystem.UnlockDatadisk(_mercenaries, _spaceTime, _magnumProjects, _statistics, _magnumCargo, _difficulty, _perkFactory, item);
                    break;
                case ContextMenuCommand.UnloadAmmo:
                    ItemStorage unloadStorage = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
                    // Unloaded ammo goes into a temporary storage that the loop below drains into
                    // cargo. The loop ends only because AddCargo takes each First out of
                    // unloadStorage, since nothing else in it shrinks the storage.
                    if (ItemInteractionSystem.UnloadWeapon(item, _merc?.CreatureData.Inventory, unloadStorage))
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.AmmoReceived);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                    }
                    while (!unloadStorage.Empty)
                    {
                        MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, unloadStorage.First, _activeShipCargo);
                    }
                    break;
                case ContextMenuCommand.Eat:
                    // One unit is consumed, and the item leaves its storage once the stack reaches
                    // 0. The descriptor's UseSound flag chooses the eat sound over the drink
                    // sound. A non-empty GarbageItemId creates a new unexamined item that is added
                    // to cargo.
                    item.StackCount -= 1;
                    if (item.StackCount == 0)
                    {
                        item.Storage?.Remove(item);
                    }
                    ConsumableDescriptor descriptor = item.View<ConsumableDescriptor>();
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(descriptor.UseSound ? SingletonMonoBehaviour<SoundsStorage>.Instance.EatSound : SingletonMonoBehaviour<SoundsStorage>.Instance.DrinkSound);
                    ConsumableRecord consumableRecord = item.Record<ConsumableRecord>();
                    if (!string.IsNullOrEmpty(consumableRecord.GarbageItemId))
                    {
                        BasePickupItem garbage = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(consumableRecord.GarbageItemId);
                        garbage.ExaminedItem = false;
                        MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, garbage, _activeShipCargo);
                    }
                    break;
                case ContextMenuCommand.Disassemble:
                case ContextMenuCommand.DisassembleAll:
                case ContextMenuCommand.DisassembleX1:
                {
                    // count is 1 for DisassembleX1 and -1 for Disassemble and DisassembleAll. On
                    // success, the output items go to cargo, and any ammo left in the item is
                    // unloaded and drained into cargo as in UnloadAmmo.
                    int count = command == ContextMenuCommand.DisassembleX1 ? 1 : -1;
                    List<BasePickupItem> items;
                    if (ItemInteractionSystem.Disassemble(item, _merc?.CreatureData.Inventory, out items, count))
                    {
                        foreach (BasePickupItem pickupItem in items)
                        {
                            MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, pickupItem, _activeShipCargo);
                        }
                        ItemStorage unloaded = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
                        ItemInteractionSystem.UnloadWeapon(item, _merc?.CreatureData.Inventory, unloaded);
                        while (!unloaded.Empty)
                        {
                            MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, unloaded.First, _activeShipCargo);
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                    }
                    break;
                }
                case ContextMenuCommand.Augment:
                    AugmentationSystem.Augment(_merc, item, _activeShipCargo, _spaceTime, _magnumCargo);
                    RefreshView();
                    break;
                case ContextMenuCommand.Implant:
                    AugmentationSystem.Implant(_merc, item, _activeShipCargo, _perkFactory);
                    RefreshView();
                    break;
                case ContextMenuCommand.ApplySkull:
                    // The mercenary is captured now because the window's callback runs later, when
                    // OnDisable may already have set _merc to null.
                    Mercenary applySkullMerc = _merc;
                    UI.Chain<ManageSkullWindow>().Invoke(v =>
                    {
                        v.Configure(item, item =>
                        {
                            SkullRecord skullRecord = item.Record<SkullRecord>();
                            StoryTriggers storyTriggers = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<StoryTriggers>();
                            Stations stations = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Stations>();
                            Mercenaries mercenaries = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Mercenaries>();
                            TravelMetadata travelMetadata = SingletonMonoBehaviour<SpaceGameMode>.Instance.TravelMetadata;
                            SpaceTime spaceTime = SingletonMonoBehaviour<SpaceGameMode>.Instance.SpaceTime;
                            Factions factions = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Factions>();
                            Missions missions = SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Missions>();
                            // The skull leaves its storage, the mercenary's profile is mapped to
                            // the skull id, the ultimate perk is added, and then the story effects
                            // run.
                            item.Storage.Remove(item);
                            mercenaries.MercToUltimateSkulls.Add(applySkullMerc.ProfileId, skullRecord.Id);
                            if (applySkullMerc != null)
                            {
                                PerkSystem.AddUltimatePerk(skullRecord.PerkId, skullRecord.Id, applySkullMerc, _perkFactory);
                            }

                            StorySystem.ApplySkull(storyTriggers, stations, missions, factions, spaceTime, travelMetadata,
                                item);
                            // Redraws only while the screen is still active, since the screen may
                            // have been disabled before the callback runs.
                            if (gameObject.activeSelf) RefreshView();
                            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.SkullApply);
                        });
                    }).Show();
                    break;
                case ContextMenuCommand.RemoveSkull:
                    // The item and mercenary are captured for the delayed answer, and the dialog
                    // text key is built from the device record id. Any option other than Yes does
                    // nothing.
                    BasePickupItem skull = item;
                    Mercenary removeSkullMerc = _merc;
                    UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                    {
                        v.Configure(
                            option =>
                            {
                                if (option == ConfirmDialogWindow.Option.Yes)
                                {
                                    skull.Storage.Remove(skull);
                                    SingletonMonoBehaviour<SpaceGameMode>.Instance.Get<Mercenaries>().MercToUltimateSkulls
                                        .Remove(removeSkullMerc.ProfileId);
                                    removeSkullMerc?.CreatureData.RemoveUltimatePerk();
                                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                                        SingletonMonoBehaviour<SoundsStorage>.Instance.SkullCancel);
                                    if (gameObject.activeSelf) RefreshView();
                                }
                            }, "ui.dialog.confirm_" + skull.Record<DeviceRecord>().Id, true, null, "ui.context.RemoveSkull",
                            "ui.tooltip.Cancel");
                    }).Show();
                    break;
                case ContextMenuCommand.RemoveAugmentation:
                    // Both removal commands take the wound slot id from _contextMenuWoundSlot and
                    // pass along the active storage.
                    AugmentationSystem.RemoveAllChainedAugmentations(_merc, _contextMenuWoundSlot.WoundSlotId, _activeShipCargo);
                    break;
                case ContextMenuCommand.RemoveImplants:
                    AugmentationSystem.RemoveAllImplants(_merc.CreatureData, _contextMenuWoundSlot.WoundSlotId, _activeShipCargo);
                    break;
            }
            RefreshView();
            // The 0.1 drag pause follows every command except Take_To_Drag, which has just started
            // a drag.
            if (command != ContextMenuCommand.Take_To_Drag) UI.Drag.Pause(0.1f);
        }

        /// <summary>
        /// leftVal becomes the count of a new clone, and rightVal stays with the source. For
        /// example, splitting 10 into 3 and 7 leaves 7 in the slot and creates a clone of 3. The
        /// clone copies the expire time and goes into the source's storage when TryPutItem
        /// succeeds. Otherwise it goes to cargo, flagged as a split item.
        /// </summary>
        private void ContextMenuOnSplitStackConfirmed(int leftVal, int rightVal)
        {
            BasePickupItem sourceItem = _contextMenuItemSlot.Item;
            BasePickupItem cloneItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(sourceItem.Id);
            sourceItem.StackCount = (short) rightVal;
            cloneItem.StackCount = (short) leftVal;
            cloneItem.ExaminedItem = false;
            cloneItem.CopyExpireTime(sourceItem);
            // TrySplitUsable receives both items only after their stack counts are set.
            ItemInteractionSystem.TrySplitUsable(sourceItem, cloneItem);
            if (!sourceItem.Storage.TryPutItem(cloneItem, CellPosition.Zero))
            {
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, cloneItem, _activeShipCargo, splittedItem: true);
            }
            RefreshView();
        }
    }
}
#endregion
