/*
 * Shows the player's backpack and equipment slots beside a row of tabs, where each tab pairs a
 * storage view or inspect window with a storage found at the player's cell or at an interacted map
 * obstacle: ship or shuttle cargo, a station stash, a capsule, a corpse, a quest storage or items
 * on the floor. OnEnable fills the labels and slots, enables the shared drag controller with this
 * screen's callbacks, and subscribes to context menu and backpack events. Hide and OnDisable take
 * the tabs and windows down and re-check the raid's item win conditions. Most item actions first
 * ask TurnSystem.CanProcessPlayerTurn and play EmptyAttack when refused. On success they rebuild
 * the views through DragControllerRefreshCallback and usually end the player's turn. The context
 * menu builds its commands from the item's record and storage source, and ContextMenuOnCmdSelected
 * acts on the slot saved in _contextMenuItemSlot.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityHelper = MELLAFEN.UnityHelper;

namespace MELLAFEN
{
    /// <summary>
    /// Inventory screen.
    /// Multiplexer screen for multiple items storages. Uses drag and drop inside.
    /// Support tabs.
    /// </summary>
    [UIView(GameLoopGroup.Dungeon)]
    public class InventoryScreen : BaseInventoryView, IStationExchangeHelper, IProcessable
    {
        /// <summary>
        /// Backpack grid. RefreshItemsList rebinds it to the current inventory's BackpackStore on
        /// every refresh and then calls InitFakeGrid with 6 and 4.
        /// </summary>
        [SerializeField] private ItemGrid _backpackGridView = default;
        /// <summary>
        /// Tab view for the ItemOnFloor storage of a cell. ConfigureTabs, ConfigureAllyInventory
        /// and RefreshItemsList add it only while that storage is not empty.
        /// </summary>
        [SerializeField] private ItemsStorageView _itemsOnFloorView = default;
        /// <summary>
        /// Shared view for obstacle stores that are neither a station stash nor an autonomous
        /// capsule. Its caption depends on whether the obstacle has a CorpsePile component.
        /// </summary>
        [SerializeField] private ItemsStorageView _objectStoreView = default;
        /// <summary>
        /// ConfigureTabs gives this view one tab per entry of _magnumCargo.ShipCargo, but only when
        /// the interacted shuttle's interaction type is ShipCargo.
        /// </summary>
        [SerializeField] private ItemsStorageView _shipCargoView = default;
        /// <summary>
        /// Gets a single tab bound to the shuttle cargo department's storage, for shuttles whose
        /// interaction type is anything other than ShipCargo.
        /// </summary>
        [SerializeField] private ItemsStorageView _shuttleCargoView = default;
        /// <summary>
        /// Bound to the autonomous capsule department's storage, not to the obstacle's own store,
        /// when the obstacle's Store is an AutonomousCapsuleStore.
        /// </summary>
        [SerializeField] private ItemsStorageView _autonomousCapsuleView = default;
        /// <summary>
        /// Used for an obstacle's QuestStorage. Its tab is added with TabType.ExchangeArea rather
        /// than Nymeric.
        /// </summary>
        [SerializeField] private ItemsStorageView _questStorageView = default;
        [SerializeField] private CommonButton _closeButton = default;
        [SerializeField] private ItemTabsView _tabsView = default;
        /// <summary>
        /// InventoryOnBackpackChanged sets this scrollbar's value to 1 each time the backpack
        /// changes.
        /// </summary>
        [SerializeField] private CommonScrollBar _backpackScrollbar = default;

        /// <summary>
        /// The station exchange window is both the view and the content of the two tabs that a
        /// station stash produces. OnEnable and ConfigureAllyInventory initialize it only when the
        /// raid has a StationId. Awake subscribes to the events of its pages.
        /// </summary>
        [SubInject] [SerializeField] private StationExchangeWindow _stationExchangeWindow = default;

        /// <summary>
        /// Both overrides are read again from _creatures.Player on every access, so they follow
        /// whichever creature is the player at that moment.
        /// </summary>
        protected override Mercenary _merc => _creatures.Player.Mercenary;
        protected override Inventory _inventory => _creatures.Player.CreatureData.Inventory;
        /// <summary>
        /// Always returns the backpack store, whichever tab is selected.
        /// </summary>
        public ItemStorage ActiveStorage => _inventory.BackpackStore;
        public StationExchangeWindow StationExchangeWindow => _stationExchangeWindow;

        /// <summary>
        /// Passed as the third argument of PlayUiSound, together with the TakeItem clip, in the
        /// control-click and drop-outside paths. It is serialized, so a prefab can set its own
        /// value.
        /// </summary>
        [SerializeField] private float _takeItemPauseAfter = -0.4f;

        /// <summary>
        /// The injected dependencies below are declared readonly with a default value. This class
        /// only reads them.
        /// </summary>
        [Inject] private readonly MagnumCargo _magnumCargo = default;
        [Inject] private readonly MagnumProgression _magnumSpaceship = default;
        [Inject] private readonly SpaceTime _spaceTime = default;
        [Inject] private readonly MapGrid _mapGrid = default;
        [Inject] private readonly MapRenderer _mapRenderer = default;
        [Inject] private readonly RaidMetadata _raidMetadata = default;
        [Inject] private readonly TravelMetadata _travelMetadata = default;
        [Inject] private readonly StoryTriggers _storyTriggers = default;
        [Inject] private readonly Factions _factions = default;
        [Inject] private readonly Stations _stations = default;
        [Inject] private readonly Missions _missions = default;
        [Inject] private readonly Mercenaries _mercenaries = default;
        [Inject] private readonly Creatures _creatures = default;
        [Inject] private readonly MapObstacles _mapObstacles = default;
        [Inject] private readonly MapController _mapController = default;
        [Inject] private readonly TurnController _turnController = default;
        [Inject] private readonly FireController _fireController = default;
        [Inject] private readonly QmorphosController _qmorphosController = default;
        [Inject] private readonly TurnMetadata _turnMetadata = default;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor = default;
        [Inject] private readonly PlayerCommandQueue _commandQueue = default;
        [Inject] private readonly PerkFactory _perkFactory = default;
        [Inject] private readonly Visibilities _visibilities = default;
        [Inject] private readonly MapEntities _mapEntities = default;
        [Inject] private readonly Difficulty _difficulty = default;

        /// <summary>
        /// ConfigureTabs sets this to whether any tab exists once configuring is done. The two
        /// take-all methods close the screen after emptying a storage only when it is true.
        /// </summary>
        private bool _hideAfterItemsOnFloorLooted = false;
        /// <summary>
        /// The obstacle that the current tabs came from. Its RefreshVisual runs after item changes
        /// and when the screen closes, so the obstacle's look follows its contents. Hide, OnDisable
        /// and each ConfigureTabs call replace or clear it.
        /// </summary>
        private MapObstacle _lastInteractObstacle;
        /// <summary>
        /// Set each time a context menu is requested, even if the item is then refused. The command
        /// and split handlers read its Item when the player picks an option, so they act on what
        /// the slot holds at that moment.
        /// </summary>
        private ItemSlot _contextMenuItemSlot;

        /// <summary>
        /// Hides the floor and object store views and drops every tab. It then rebuilds through
        /// ConfigureTabs(null), which leaves only the tabs for corpses and floor items at the
        /// player's own cell and clears _lastInteractObstacle.
        /// </summary>
        public void RemoveStoreTab()
        {
            _itemsOnFloorView.Hide();
            _objectStoreView.Hide();
            _tabsView.RemoveTabs();
            ConfigureTabs(null);
        }

        /// <summary>
        /// Appends tabs to whatever _tabsView already holds; RemoveStoreTab clears the tabs before
        /// calling this. Obstacle tabs come first, checked in this order: shuttle, then Store
        /// (stash, capsule, other), then CorpseStorage, then QuestStorage. After them come the
        /// corpse tabs for the player's cell and finally the player's floor tab. The order matters
        /// because SelectAndShowFirstTab opens whichever tab was added first.
        /// </summary>
        public void ConfigureTabs(MapObstacle obstacleToInteract = null)
        {
            var creature = _creatures.Player.CreatureData;
            // Read before any branch runs. It can be null when no floor storage exists at the
            // player's cell, and the check at the end allows for that.
            var itemOnFloor = _itemsOnFloor.Get(creature.Position);
            _lastInteractObstacle = obstacleToInteract;

            if (obstacleToInteract != null)
            {
                if (obstacleToInteract.TryGetComponent<Shuttle>(out var interactedShuttle))
                {
                    if (interactedShuttle.InteractionInventoryType == EShuttleInteractionInventoryType.ShipCargo)
                    {
                        // The index t is used in both ShipCargo and Tabs, so Tabs needs at least
                        // as many entries as ShipCargo. For example, t = 0 with an empty tab name
                        // gets the caption from key "ui.magnum.cargo1"; otherwise the stored name
                        // is used.
                        for (int t = 0; t < _magnumCargo.ShipCargo.Count; t++)
                        {
                            var storage = _magnumCargo.ShipCargo[t];
                            var magnumTab = _magnumCargo.Tabs[t];
                            var tab = _tabsView.AddTab(_shipCargoView, storage, TabType.Nymeric);
                            if (string.IsNullOrEmpty(magnumTab.Name))
                                _shipCargoView.AddCaptionByTab(storage,
                                    Localization.Get($"ui.magnum.cargo{t + 1}"));
                            else _shipCargoView.AddCaptionByTab(storage, magnumTab.Name);
                        }
                    }
                    else
                    {
                        // When the ship has no shuttle cargo department, GetDepartment returns
                        // null and no tab is added. The same applies to the capsule department
                        // below.
                        var shuttleDepartment = _magnumSpaceship.GetDepartment<ShuttleCargoDepartment>();
                        if (shuttleDepartment != null)
                        {
                            var tab = _tabsView.AddTab(_shuttleCargoView, shuttleDepartment.ShuttleCargo,
                                TabType.Nymeric);
                            _shuttleCargoView.AddCaptionByTab(shuttleDepartment.ShuttleCargo,
                                Localization.Get("ui.magnum.shuttleCargo"));
                        }
                    }
                }
                else if (obstacleToInteract.Store != null)
                {
                    if (obstacleToInteract.Store is StationStash)
                    {
                        // A stash produces two tabs that both point at the exchange window, one
                        // with ExchangeArea and one with StationCargo. The tab type tells them
                        // apart, since their view and content are the same.
                        _tabsView.AddTab(_stationExchangeWindow, _stationExchangeWindow, TabType.ExchangeArea);
                        _tabsView.AddTab(_stationExchangeWindow, _stationExchangeWindow, TabType.StationCargo);
                    }
                    else if (obstacleToInteract.Store is AutonomousCapsuleStore capsuleStore)
                    {
                        var capsuleDepartment = _magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
                        if (capsuleDepartment != null)
                        {
                            var tab = _tabsView.AddTab(_autonomousCapsuleView, capsuleDepartment.CapsuleStorage,
                                TabType.Nymeric);
                            _autonomousCapsuleView.AddCaptionByTab(capsuleDepartment.CapsuleStorage,
                                Localization.Get("ui.caption.autonomecapsule"));
                        }
                    }
                    else
                    {
                        _tabsView.AddTab(_objectStoreView, obstacleToInteract.Store.storage, TabType.Nymeric);
                        if (obstacleToInteract.HasComponent<CorpsePile>())
                        {
                            _objectStoreView.AddCaptionByTab(obstacleToInteract.Store.storage,
                                Localization.Get("ui.mapobject.corpsepile.caption"));
                        }
                        else
                        {
                            _objectStoreView.AddCaptionByTab(obstacleToInteract.Store.storage,
                                Localization.Get("ui.caption.store"));
                        }
                    }
                }
                else if (obstacleToInteract.CorpseStorage != null)
                {
                    // The clicked corpse gets the first tab. Other corpses that the raycast finds
                    // at the same position follow, and the clicked one is skipped so it does not
                    // appear twice.
                    _tabsView.AddTab(UI.Get<CorpseInspectWindow>(),
                        obstacleToInteract.GetComponent<CorpseStorage>(), TabType.Nymeric);

                    foreach (var mapObstacle in _mapObstacles.RaycastMapObstacles(obstacleToInteract.pos.X,
                        obstacleToInteract.pos.Y))
                    {
                        if (mapObstacle.CorpseStorage == null || mapObstacle == obstacleToInteract)
                            continue;

                        _tabsView.AddTab(UI.Get<CorpseInspectWindow>(), mapObstacle.CorpseStorage,
                            TabType.Nymeric);
                    }

                    // The floor tab under the obstacle is added only when the obstacle is not on
                    // the player's cell. When it is on that cell, the player-cell floor tab at the
                    // end already covers the same storage.
                    if (!creature.Position.Equals(obstacleToInteract.pos))
                    {
                        var itemOnFloorUnderObstacle = _itemsOnFloor.Get(obstacleToInteract.pos);
                        if (itemOnFloorUnderObstacle != null && !itemOnFloorUnderObstacle.Storage.Empty)
                        {
                            _tabsView.AddTab(_itemsOnFloorView, itemOnFloorUnderObstacle.Storage, TabType.Nymeric);
                        }
                    }
                }
                else if (obstacleToInteract.QuestStorage != null)
                {
                    _tabsView.AddTab(_questStorageView, obstacleToInteract.QuestStorage.Storage, TabType.ExchangeArea);
                    _questStorageView.AddCaptionByTab(obstacleToInteract.QuestStorage.Storage,
                        Localization.Get("ui.caption.store"));
                }
            }

            // This scan runs only when there is no obstacle or the obstacle is on another cell. If
            // the obstacle stands on the player's cell, that cell's corpses get tabs only through
            // the CorpseStorage branch above. CheckLootTrigger runs for the corpses found here,
            // but not for the interacted corpse in that branch.
            if (obstacleToInteract == null || !creature.Position.Equals(obstacleToInteract.pos))
            {
                foreach (var mapObstacle in _mapObstacles.RaycastMapObstacles(
                    _creatures.Player.CreatureData.Position.X,
                    _creatures.Player.CreatureData.Position.Y))
                {
                    if (mapObstacle.CorpseStorage == null)
                        continue;

                    mapObstacle.CorpseStorage.CheckLootTrigger();
                    _tabsView.AddTab(UI.Get<CorpseInspectWindow>(), mapObstacle.CorpseStorage,
                        TabType.Nymeric);
                }
            }

            // Added last, so obstacle and corpse tabs come before the player's own floor tab.
            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
            {
                _tabsView.AddTab(_itemsOnFloorView, itemOnFloor.Storage, TabType.Nymeric);
            }

            _hideAfterItemsOnFloorLooted = _tabsView.TabsCount > 0;
            _tabsView.SelectAndShowFirstTab();
        }

        /// <summary>
        /// Per-frame input hook. The Inventory key closes the screen. SwapWeapon swaps weapons and
        /// refreshes, but only when nothing is being dragged. Any other input goes to the dungeon
        /// HUD's hotkey map, which may set interruptProcessing itself. The two early returns set it
        /// to true so the caller stops there.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            var input = SingletonMonoBehaviour<InputController>.Instance;
            if (input.IsKeyDown("Inventory"))
            {
                Hide();
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("SwapWeapon") && !UI.Drag.IsDragging)
            {
                PlayerInteractionSystem.SwapWeapon(_creatures);
                DragControllerRefreshCallback();
                interruptProcessing = true;
                return;
            }

            var dungeonHud = UI.Get<DungeonHudScreen>();
            dungeonHud.ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        /// <summary>
        /// Repeats OnEnable's label, refresh and drag setup, but builds the tabs from an ally. A
        /// MonsterInspectWindow tab bound to the ally comes first, then the corpses and the floor
        /// storage at the ally's position. Unlike OnEnable, it checks the profile record for null,
        /// does not move the backpack scroll or navigation selection, and does not subscribe to
        /// context menu or backpack events.
        /// </summary>
        public void ConfigureAllyInventory(Creature ally)
        {
            // The name labels come from the raid mercenary, not from the ally passed in.
            _agentName.text = Localization.Get($"monster.{_mercenaries.MercenaryInRaid.ProfileId}.name");
            _agentSpec.text = _mercenaries.MercenaryInRaid.AgentName;
            Localization.ActualizeFontAndSize(_agentName);
            Localization.ActualizeFontAndSize(_agentSpec);

            if (!string.IsNullOrEmpty(_raidMetadata.StationId))
                _stationExchangeWindow.Initialize(_stations.Get(_raidMetadata.StationId), this);

            RefreshItemsList(false);
            RefreshWeight();
            RefreshResists(_creatures.Player.Mercenary);

            var dragController = UI.Drag;
            var profileRecord = Data.MercenaryProfiles.GetRecord(_creatures.Player.Mercenary.ProfileId);
            if (profileRecord != null)
            {
                InitCharacterImg(profileRecord.ActorId);
            }

            // Reloads through drag use OnlyCurrentWeapon mode. The callbacks registered next are
            // the same ones OnEnable registers, so drag behaviour does not depend on which entry
            // point opened the screen.
            dragController.Enable(_spaceTime, _creatures.Player.Mercenary, _perkFactory,
                DragReloadMode.OnlyCurrentWeapon);
            dragController.SetRefreshCallback(DragControllerRefreshCallback);
            dragController.SetDropOutsideCallback(DragControllerDropOutsideCallback);
            dragController.SetInteractionCallback(DragControllerInteractionCallback);
            dragController.SetCanBeginDragCallback(DragControllerCanBeginDragCallback);
            dragController.SetControlClickCallback(DragControllerControlClickCallback);
            dragController.SetShowContextMenuCallback(DragControllerShowContextMenuCallback);
            dragController.SetShiftClickToStorageCallback(DragControllerShiftClickToStorageCallback);
            dragController.SetShiftClickToTabCallback(DragControllerShiftClickToTabCallback);

            // Local helper for the loop below; each corpse found at the ally's cell gets its own
            // CorpseInspectWindow tab.
            void AddTabForCorpse(CorpseStorage storage) =>
                _tabsView.AddTab(UI.Get<CorpseInspectWindow>(), storage, TabType.Nymeric);

            _tabsView.AddTab(UI.Get<MonsterInspectWindow>(), ally, TabType.Nymeric);
            // Corpses and floor items are taken from the ally's current cell, not the player's.
            var corpsePosition = ally.CreatureData.Position;
            foreach (var mapObstacle in _mapObstacles.RaycastMapObstacles(corpsePosition.X, corpsePosition.Y))
            {
                if (mapObstacle.CorpseStorage == null)
                    continue;

                AddTabForCorpse(mapObstacle.CorpseStorage);
            }

            var itemOnFloor = _itemsOnFloor.Get(corpsePosition);
            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
            {
                _tabsView.AddTab(_itemsOnFloorView, itemOnFloor.Storage, TabType.Nymeric);
            }

            _tabsView.SelectAndShowFirstTab();
        }

        /// <summary>
        /// Closes the screen in this order: disable drag, optionally hide the child views and
        /// inspect windows, refresh and forget the last obstacle, drop all tabs, re-check win
        /// conditions, and finally UI.Back(false). Every call in this class uses the default
        /// hideAllWindows = true. Unlike OnDisable, it also hides MonsterInspectWindow.
        /// </summary>
        private void Hide(bool hideAllWindows = true)
        {
            UI.Drag.Disable();
            if (hideAllWindows)
            {
                _itemsOnFloorView.Hide();
                _objectStoreView.Hide();
                if (UI.IsShowing<CorpseInspectWindow>())
                    UI.Hide<CorpseInspectWindow>();
                if (UI.IsShowing<MonsterInspectWindow>())
                    UI.Hide<MonsterInspectWindow>();

                _shipCargoView.Hide();
                _shuttleCargoView.Hide();
                _autonomousCapsuleView.Hide();
                _questStorageView.Hide();
                _stationExchangeWindow.Hide();
            }

            if (_lastInteractObstacle != null)
            {
                _lastInteractObstacle.RefreshVisual();
            }

            _lastInteractObstacle = null;
            _tabsView.RemoveTabs();

            // Item win conditions are re-checked only while the player is alive.
            // RecheckItemConditions runs before CheckItemConditions, both against the player's
            // current inventory.
            if (_creatures.Player.CreatureData.Health.Alive)
            {
                _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata,
                    _magnumSpaceship,
                    _creatures.Player.CreatureData.Inventory, _difficulty);
                _raidMetadata.WinCondition.CheckItemConditions(_creatures.Player.CreatureData.Inventory,
                    _magnumSpaceship);
            }

            UI.Back(false);
        }

        /// <summary>
        /// Passes the player's floor storage, created at the player's cell if missing, to
        /// UnloadWeapon along with the inventory. GetOrCreate runs even when the turn check fails.
        /// On success it refreshes the lists and the HUD vest and weapon, then ends the turn. The
        /// sound is AmmoReceived on success and EmptyAttack otherwise, and plays only when
        /// playSound is true. Returns whether the unload happened.
        /// </summary>
        public bool TryUnloadWeapon(BasePickupItem item, bool playSound = true)
        {
            ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
            bool success = false;

            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) &&
                ItemInteractionSystem.UnloadWeapon(item, _creatures.Player.CreatureData.Inventory, floor.Storage))
            {
                RefreshItemsList(true);

                UI.Get<DungeonHudScreen>().VestPanel.Refresh();
                UI.Get<DungeonHudScreen>().RefreshWeapon();

                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
                success = true;
            }

            if (playSound)
            {
                AudioClip clip = success
                    ? SingletonMonoBehaviour<SoundsStorage>.Instance.AmmoReceived
                    : SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(clip);
            }

            return success;
        }

        /// <summary>
        /// Accepts the reload if either the weapon check or the launcher check passes, searching
        /// all inventory storages. StartReload gets null as its second argument, while the
        /// drag-and-drop reload in DragControllerInteractionCallback passes the dragged item. The
        /// turn is not ended here.
        /// </summary>
        public void Reload(BasePickupItem item)
        {
            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) &&
                (ReloadWeaponSystem.CanReload(_inventory, item, _inventory.Storages, true) ||
                 ReloadLauncherSystem.CanReload(_inventory, item, _inventory.Storages)))
            {
                _creatures.Player.StartReload(item, null);
                _creatures.Player.CreatureData.EffectsController
                    .PropagateAction(PlayerActionHappened.HandAction);

                DragControllerRefreshCallback();
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            }
        }

        /// <summary>
        /// Refuses locked items. The sound is chosen by record type before the item moves, and the
        /// player's floor storage is handed to Inventory.Unequip along with the item. On success it
        /// refreshes, then ends the turn.
        /// </summary>
        public void Unequip(BasePickupItem item)
        {
            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) && !item.Locked)
            {
                if (item.Is<WeaponRecord>())
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .EquipWeapon);
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .TakeItem);
                }

                ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
                _inventory.Unequip(item, floor.Storage);
                DragControllerRefreshCallback();

                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack);
            }
        }

        /// <summary>
        /// Removes count units from the stack, then raises the liquid at the player's cell with
        /// black liquid once per unit. For example, a stack of 7 with count 5 leaves 2 and makes
        /// five PutLiquid calls; a stack of exactly 5 is removed from its storage; a stack of 3 is
        /// refused with EmptyAttack. There is no turn check here, and the turn ends whenever the
        /// spill goes ahead.
        /// </summary>
        public void SpillOnTheFloor(BasePickupItem item, short count)
        {
            if (item.StackCount < count)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            if (item.StackCount == count)
                item.Storage.Remove(item);
            else item.StackCount -= count;

            var position = _creatures.Player.CreatureData.Position;
            var mapCell = _mapGrid.GetCell(position);

            for (int i = 0; i < (int)count; i++)
            {
                _mapRenderer.PutLiquid(position.X, position.Y, (byte)(mapCell.LiquidLevel + 1), LiquidType.Black);
            }

            DragControllerRefreshCallback();
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
        }

        /// <summary>
        /// putIfBusy is forwarded to Inventory.TakeOrEquip; the context menu Take passes true. On
        /// success it plays the weapon or take sound, refreshes, propagates HandAction and ends the
        /// turn.
        /// </summary>
        private void Take(BasePickupItem item, bool putIfBusy)
        {
            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) &&
                _inventory.TakeOrEquip(item, putIfBusy))
            {
                if (item.Is<WeaponRecord>())
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .EquipWeapon);
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .TakeItem);
                }

                DragControllerRefreshCallback();
                _creatures.Player.CreatureData.EffectsController.PropagateAction(
                    PlayerActionHappened
                        .HandAction);

                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack);
            }
        }

        /// <summary>
        /// Starts a manual drag of the slot only when the turn can be processed and the input mode
        /// is anything other than KeyboardAndMouse. Otherwise it plays EmptyAttack and nothing
        /// moves.
        /// </summary>
        void TakeToDrag(ItemSlot slot)
        {
            if (!TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) ||
                SingletonMonoBehaviour<InputController>.Instance.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack);
                return;
            }
            
            UI.Drag.ManualStartDrag(slot);
        }
        

        /// <summary>
        /// Creates or fetches the player's floor storage before the turn check and hands it to
        /// Inventory.Equip. On success it plays the weapon or take sound, refreshes and ends the
        /// turn.
        /// </summary>
        private void Equip(BasePickupItem item)
        {
            ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) &&
                _inventory.Equip(item, floor.Storage))
            {
                if (item.Is<WeaponRecord>())
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .EquipWeapon);
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .TakeItem);
                }

                DragControllerRefreshCallback();
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack);
            }
        }

        /// <summary>
        /// ApplyConsumable runs only after the turn check passes, because of the short-circuit. A
        /// failure of either plays EmptyAttack and returns. The use sound is the descriptor's
        /// UseSound when one is assigned, otherwise EatSound. The turn ends only when spendTurn is
        /// true.
        /// </summary>
        public void PutConsumableInCharacter(BasePickupItem item, bool spendTurn)
        {
            if (!TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) ||
                !ItemInteractionSystem.ApplyConsumable(item, _creatures.Player, _qmorphosController))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            ConsumableDescriptor descriptor = item.View<ConsumableDescriptor>();
            ConsumableRecord record = item.Record<ConsumableRecord>();
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(descriptor.UseSound
                ? descriptor.UseSound
                : SingletonMonoBehaviour<SoundsStorage>.Instance.EatSound);

            // handling trash item
            if (!string.IsNullOrEmpty(record.GarbageItemId))
            {
                var garbageItem =
                    SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(record.GarbageItemId);
                // A garbage item goes into the inventory if there is room; otherwise it is stacked
                // onto the floor storage at the player's cell.
                if (!_inventory.TakeOrEquip(garbageItem))
                {
                    ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
                    ItemOnFloorSystem.StackItemOnFloor(garbageItem, floor.Storage);
                }
            }

            DragControllerRefreshCallback();
            // The HUD effect panel is ticked before EatOrDrink is propagated. This runs whether or
            // not spendTurn ends the turn.
            UI.Get<DungeonHudScreen>().Effects.EffectsControllerOnTick();
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.EatOrDrink);
            if (spendTurn)
            {
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// Only opens the health monitor and puts HealthScreen into Fixate mode with this item and
        /// spendTurn; the wound is applied later through that screen. Nothing plays when the item
        /// is not fixation medicine or the turn cannot be processed.
        /// </summary>
        public void FixWound(BasePickupItem item, bool spendTurn)
        {
            if (item.Is<FixationMedicineRecord>() &&
                TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
            {
                UI.Get<DungeonHudScreen>().ToggleHealthMonitor();
                UI.Get<HealthScreen>().StartApplyMedkitMode(item, HealthScreen.ApplyMedkitMode.Fixate, spendTurn);
            }
        }

        /// <summary>
        /// Needs a weapon record whose MeleeCanAmputate is set. Here HealthScreen enters Amputate
        /// mode before the health monitor is toggled, the reverse of FixWound's order.
        /// </summary>
        public void Amputate(BasePickupItem item, bool spendTurn)
        {
            WeaponRecord weapon = item.Record<WeaponRecord>();
            if (weapon != null && weapon.MeleeCanAmputate &&
                TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
            {
                UI.Get<HealthScreen>().StartApplyMedkitMode(item, HealthScreen.ApplyMedkitMode.Amputate, spendTurn);
                UI.Get<DungeonHudScreen>().ToggleHealthMonitor();
            }
        }

        /// <summary>
        /// disassembleCount is passed straight to ItemInteractionSystem.Disassemble. The context
        /// menu sends 1 for DisassembleX1 and -1 for the other two disassemble commands. Locked
        /// items are refused. EmptyAttack plays on refusal only when playSound is true.
        /// </summary>
        public void DisassembleItem(BasePickupItem item, short disassembleCount, bool spendTurn,
            bool playSound = true)
        {
            if (TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures) &&
                !item.Locked &&
                ItemInteractionSystem.Disassemble(item, _creatures.Player.CreatureData.Inventory,
                    out List<BasePickupItem> newItems, disassembleCount))
            {
                if (item.Is<WeaponRecord>())
                {
                    // Disassembling a weapon whose RequiredAmmo is "BatteryCells" raises the
                    // DisassembleBatteryGuns perk action.
                    if (item.Record<WeaponRecord>().RequiredAmmo == "BatteryCells")
                        _creatures.Player.RaisePerkAction(PerkLevelUpActionType.DisassembleBatteryGuns);
                }

                // Every part produced is stacked onto the floor storage at the player's cell
                // rather than into the backpack.
                foreach (var newItem in newItems)
                {
                    ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
                    ItemOnFloorSystem.StackItemOnFloor(newItem, floor.Storage);
                }

                DragControllerRefreshCallback();

                if (spendTurn)
                {
                    PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
                }
            }
            else if (playSound)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            }
        }

        /// <summary>
        /// Checks only the turn and does not call ApplyConsumable. It removes every BurningEffect
        /// from the player, removes fire at the player's cell, and adds 5 units of water liquid
        /// there. It then handles the garbage item and takes one unit from the stack. The context
        /// menu offers this only for Drink consumables, so a ConsumableRecord is expected to exist.
        /// </summary>
        public void RemoveFire(BasePickupItem item, bool spendTurn)
        {
            if (!TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            _creatures.Player.CreatureData.EffectsController.RemoveAllEffects<BurningEffect>();
            _fireController.RemoveFire(_creatures.Player.CreatureData.Position);
            _mapRenderer.AddLiquid(_creatures.Player.CreatureData.Position.X,
                _creatures.Player.CreatureData.Position.Y,
                5, LiquidType.Water);

            var consumableRecord = item.Record<ConsumableRecord>();
            if (!string.IsNullOrEmpty(consumableRecord.GarbageItemId))
            {
                var garbageItem =
                    SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(consumableRecord.GarbageItemId);
                if (!_inventory.TakeOrEquip(garbageItem))
                {
                    ItemOnFloor floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
                    ItemOnFloorSystem.StackItemOnFloor(garbageItem, floor.Storage);
                }
            }

            // For example, a stack of 3 becomes 2, and a stack of 1 is removed from its storage.
            if (item.StackCount > 1)
            {
                item.StackCount--;
            }
            else
            {
                item.Storage.Remove(item);
            }

            DragControllerRefreshCallback();
            UI.Get<DungeonHudScreen>().Effects.EffectsControllerOnTick();
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            if (spendTurn)
            {
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// Checks the item types in a fixed order, and the first match wins. Consumables go to
        /// PutConsumableInCharacter. Placeable devices are queued as a command and the screen
        /// closes. Other devices run through ExecuteDeviceUsage, after a confirmation dialog if the
        /// record asks for one. Experience gainers level the player up. Anything else plays
        /// EmptyAttack.
        /// </summary>
        public void InteractWithCharacter(BasePickupItem item, bool spendTurn)
        {
            if (!TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
                return;
            }

            if (item.Is<ConsumableRecord>())
            {
                PutConsumableInCharacter(item, spendTurn);
                return;
            }

            if (item.Is<PlaceableDeviceRecord>())
            {
                // The command takes the player's current AnyActionProcessedFlag, and then the flag
                // is reset to false. The command runs from the queue after this screen has closed.
                _commandQueue.Add(new UsePlaceableCommand(item, _creatures.Player.AnyActionProcessedFlag));
                _creatures.Player.AnyActionProcessedFlag = false;
                Hide();
                return;
            }
            
            void AgreeToUse()
            {
                ExecuteDeviceUsage(item, spendTurn);
            }
            
            if (item.Is<DeviceRecord>())
            {
                var record = item.Record<DeviceRecord>();
                // Only devices whose UseEffect has the "BreakPact" key pass the RemoveSkull and
                // Cancel label keys to the dialog; for any other device those two arguments are
                // null.
                bool isAnulator = record.UseEffect.ContainsKey("BreakPact");
                
                // With a confirmation box, the device is used only when the player picks Yes, and
                // any other option does nothing. The method returns at once, so turn spending
                // happens later inside ExecuteDeviceUsage.
                if (record.ShowConfirmBox)
                    UI.Chain<ConfirmDialogWindow>()
                        .Invoke(v => v.Configure(option =>
                        {
                            if (option == ConfirmDialogWindow.Option.Yes)
                            {
                                AgreeToUse();
                            }
                        }, $"ui.dialog.confirm_{record.Id}", true, null, 
                            isAnulator ? "ui.context.RemoveSkull" : null, isAnulator ? "ui.tooltip.Cancel" : null ))
                        .Show();
                else AgreeToUse();
                return;
            }

            if (item.Is<ExpGainerRecord>())
            {
                // UseExpGainer is called with isUse: true. When it fails, the level-up does not
                // happen and EmptyAttack plays.
                if (!ItemInteractionSystem.UseExpGainer(item, _merc, _perkFactory, isUse: true))
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .EmptyAttack);
                    return;
                }

                _creatures.Player.ApplyLevelUpOnConsumeItem(item.Record<ExpGainerRecord>().ItemClass);
                DragControllerRefreshCallback();
                if (spendTurn)
                {
                    PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
                }

                return;
            }

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                .Instance
                .EmptyAttack);
        }

        /// <summary>
        /// Takes everything from the corpse shown in CorpseInspectWindow. All items from every
        /// storage of the corpse's inventory are copied into allLoot before any are taken, so the
        /// storages are not iterated while items move out. Each item is offered to TakeOrEquip in
        /// turn, and items that do not fit stay on the corpse.
        /// </summary>
        public void TakeAllFromCorpse()
        {
            var corpseInspect = UI.Get<CorpseInspectWindow>();
            List<BasePickupItem> allLoot = new List<BasePickupItem>();

            foreach (ItemStorage itemStorage in corpseInspect.CorpseStorage.CreatureData.Inventory.Storages)
            {
                allLoot.AddRange(itemStorage.Items);
            }

            bool looted = false;
            for (var i = 0; i < allLoot.Count; i++)
            {
                BasePickupItem loot = allLoot[i];
                if (_inventory.TakeOrEquip(loot))
                {
                    looted = true;
                }
            }

            // A corpse with no items returns here with no sound, no refresh and no turn spent.
            // Once any items exist, the turn is spent even if none could be taken.
            if (allLoot.Count <= 0)
                return;

            if (looted)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .TakeItem);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack);
            }

            DragControllerRefreshCallback();

            // The screen closes when the corpse's inventory is empty and tabs existed when
            // configuring finished. HandAction and the end of the turn still run after Hide.
            if (corpseInspect.CorpseStorage.CreatureData.Inventory.Empty && _hideAfterItemsOnFloorLooted)
            {
                Hide();
            }

            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
        }

        /// <summary>
        /// Does for one storage view what TakeAllFromCorpse does for a corpse: it snapshots the
        /// items, offers each to TakeOrEquip, plays TakeItem if any moved and EmptyAttack if none
        /// did, then refreshes and ends the turn. An empty storage returns at once with nothing
        /// spent.
        /// </summary>
        public void TakeAllFromItemStorage(ItemsStorageView storageView)
        {
            if (storageView.Storage.Empty)
                return;

            var allLoot = new List<BasePickupItem>();

            var looted = false;
            allLoot.AddRange(storageView.Storage.Items);
            for (var i = 0; i < allLoot.Count; i++)
            {
                BasePickupItem loot = allLoot[i];
                if (_inventory.TakeOrEquip(loot))
                {
                    looted = true;
                }
            }

            if (allLoot.Count <= 0)
                return;

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                looted
                    ? SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem
                    : SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            DragControllerRefreshCallback();

            // Closes only if the view is still active, its storage is now empty, and tabs existed
            // when configuring finished. The obstacle visual is refreshed afterwards either way.
            if (storageView.IsViewActive && storageView.Storage.Empty && _hideAfterItemsOnFloorLooted)
            {
                Hide();
            }

            if (_lastInteractObstacle != null)
            {
                _lastInteractObstacle.RefreshVisual();
            }

            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
        }

        /// <summary>
        /// Rebinds the backpack grid, backpack slot, armour, vest and weapon slots, the HUD weapon
        /// and vest, and any open inspect window, and hides the current tooltip. While the
        /// GameObject is active, it also calls GetOrCreate on the player-cell floor storage and
        /// redraws every tab; the floor tab's presence is kept in step with that storage only when
        /// refreshFloor is true.
        /// </summary>
        public void RefreshItemsList(bool refreshFloor = true)
        {
            Inventory inventory = _creatures.Player.CreatureData.Inventory;
            _backpackGridView.Initialize(inventory.BackpackStore);
            _backpackGridView.InitFakeGrid(6, 4);

            _backpackSlot.Initialize(inventory.BackpackSlot.First, inventory.BackpackSlot);

            UI.Get<DungeonHudScreen>().RefreshWeapon();
            UI.Get<DungeonHudScreen>().RefreshVest();
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            if (UI.IsShowing<MonsterInspectWindow>())
                UI.Get<MonsterInspectWindow>().RefreshSlots();
            if (UI.IsShowing<CorpseInspectWindow>())
                UI.Get<CorpseInspectWindow>().RefreshSlots();
            RefreshHelmetAndArmor();
            RefreshVest();
            RefreshWeapon();
            if (_lastInteractObstacle != null)
                _lastInteractObstacle.RefreshVisual();

            if (gameObject.activeSelf)
            {
                var itemsOnFloor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);
                if (refreshFloor)
                {
                    // An empty floor tab is removed only in KeyboardAndMouse mode; in other modes
                    // it stays. When tabs remain after the removal, the first one is selected and
                    // shown again.
                    if (itemsOnFloor.Storage.Empty && _tabsView.HasTab(itemsOnFloor.Storage) &&
                        SingletonMonoBehaviour<InputController>.Instance.Mode ==
                        InputController.InputMode.KeyboardAndMouse)
                    {
                        _tabsView.RemoveTab(itemsOnFloor.Storage);
                        if (_tabsView.TabsCount > 0)
                            _tabsView.SelectAndShowFirstTab();
                    }
                    else if (!itemsOnFloor.Storage.Empty && !_tabsView.HasTab(itemsOnFloor.Storage))
                    {
                        var tab = _tabsView.AddTab(_itemsOnFloorView, itemsOnFloor.Storage, TabType.Nymeric);
                        if (_tabsView.TabsCount == 1)
                            tab.Select();
                    }
                }
                
                _tabsView.RefreshAllTabs();
            }
        }

        /// <summary>
        /// Rebinds the four armour slots to the first item of each inventory slot and then redraws
        /// the resists, so the resist readout is refreshed whenever these slots are.
        /// </summary>
        public void RefreshHelmetAndArmor()
        {
            var inventory = _creatures.Player.CreatureData.Inventory;
            _armorSlot.Initialize(inventory.ArmorSlot.First, inventory.ArmorSlot);
            _helmetSlot.Initialize(inventory.HelmetSlot.First, inventory.HelmetSlot);
            _leggingsSlot.Initialize(inventory.LeggingsSlot.First, inventory.LeggingsSlot);
            _bootsSlot.Initialize(inventory.BootsSlot.First, inventory.BootsSlot);

            RefreshResists(_creatures.Player.Mercenary);
        }

        public void RefreshVest()
        {
            var inventory = _creatures.Player.CreatureData.Inventory;
            _vestSlot.Initialize(inventory.VestSlot.First, inventory.VestSlot);
        }

        /// <summary>
        /// When the player has a WoundEffectArmUnavailable effect, the primary slot is hidden, the
        /// amputated placeholder is shown, and the primary slot is not rebound. The secondary slot
        /// is always bound, as empty or with its item. The additional and servo-arm slots are shown
        /// only when the inventory has them, and are hidden otherwise.
        /// </summary>
        public void RefreshWeapon()
        {
            var inventory = _creatures.Player.CreatureData.Inventory;

            var primary = inventory.PrimarySlot.First;
            var secondary = inventory.SecondarySlot.First;
            var servoArm = inventory.ServoArmSlot.First;
            var additional = inventory.AdditionalSlot.First;

            var amputated = _merc.CreatureData.EffectsController.HasAnyEffect<WoundEffectArmUnavailable>();
            _amputatedPrimaryWeapon.gameObject.SetActive(amputated);
            _primarySlot.gameObject.SetActive(!amputated);
            if (!amputated)
            {
                if (primary == null)
                    _primarySlot.InitializeEmpty(inventory.PrimarySlot);
                else _primarySlot.Initialize(primary, primary.Storage);
            }

            if (secondary == null)
            {
                _secondarySlot.InitializeEmpty(_inventory.SecondarySlot);
            }
            else
                _secondarySlot.Initialize(secondary, secondary.Storage);

            if (inventory.HasAdditionalSlot)
            {
                _additionalSlot.gameObject.SetActive(true);
                if (additional == null)
                    _additionalSlot.InitializeEmpty(inventory.AdditionalSlot);
                else _additionalSlot.Initialize(additional, additional.Storage);
            }
            else
                _additionalSlot.gameObject.SetActive(false);

            if (inventory.HasServoArm)
            {
                _servoArmSlot.gameObject.SetActive(true);
                if (servoArm == null)
                    _servoArmSlot.InitializeEmpty(inventory.ServoArmSlot);
                else
                    _servoArmSlot.Initialize(servoArm, servoArm.Storage);
            }
            else
                _servoArmSlot.gameObject.SetActive(false);
        }

        /// <summary>
        /// These subscriptions are made once, on Awake. OnEnable and OnDisable do not change them,
        /// so the exchange and trade handlers stay attached while the screen is hidden.
        /// </summary>
        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _stationExchangeWindow.ExchangePage.ItemsExchanged += ExchangePageOnItemsExchanged;
            _stationExchangeWindow.ExchangePage.TransferItemsFromStation += ExchangePageOnTransferItemsFromStation;
            _stationExchangeWindow.ExchangePage.TransferItemsToStation += ExchangePageOnTransferItemsToStation;
            _stationExchangeWindow.TradePage.ItemsPurchased += CargoTradePageOnItemsPurchased;
        }

        /// <summary>
        /// OnEnable passes refreshFloor = false to RefreshItemsList, so this first refresh neither
        /// adds nor removes the floor tab. Unlike ConfigureAllyInventory, it expects the mercenary
        /// profile record to exist.
        /// </summary>
        private void OnEnable()
        {
            _agentName.text = Localization.Get($"monster.{_mercenaries.MercenaryInRaid.ProfileId}.name");
            _agentSpec.text = _mercenaries.MercenaryInRaid.AgentName;
            Localization.ActualizeFontAndSize(_agentName);
            Localization.ActualizeFontAndSize(_agentSpec);

            if (!string.IsNullOrEmpty(_raidMetadata.StationId))
                _stationExchangeWindow.Initialize(_stations.Get(_raidMetadata.StationId), this);

            RefreshItemsList(false);
            RefreshWeight();
            RefreshResists(_creatures.Player.Mercenary);

            var record = Data.MercenaryProfiles.GetRecord(_creatures.Player.Mercenary.ProfileId);
            InitCharacterImg(record.ActorId);

            var dragController = UI.Drag;
            dragController.Enable(_spaceTime, _creatures.Player.Mercenary, _perkFactory,
                DragReloadMode.OnlyCurrentWeapon);
            dragController.SetRefreshCallback(DragControllerRefreshCallback);
            dragController.SetDropOutsideCallback(DragControllerDropOutsideCallback);
            dragController.SetInteractionCallback(DragControllerInteractionCallback);
            dragController.SetCanBeginDragCallback(DragControllerCanBeginDragCallback);
            dragController.SetControlClickCallback(DragControllerControlClickCallback);
            dragController.SetShowContextMenuCallback(DragControllerShowContextMenuCallback);
            dragController.SetShiftClickToStorageCallback(DragControllerShiftClickToStorageCallback);
            dragController.SetShiftClickToTabCallback(DragControllerShiftClickToTabCallback);

            // Sets the backpack scroll's vertical position to 1 before asking for the upper-left
            // visible slot, so navigation selection lands on a slot that is actually visible.
            if (_backpackGridView.ItemGridScroll != null)
                _backpackGridView.ItemGridScroll.VerticalNormalizedPosition = 1f;
            var availableSlot = _backpackGridView.GetLeftUpperVisibleSlot();
            if (availableSlot != null)
            {
                var center = availableSlot.transform.GetCenterPosition();
                UI.Navigation.Select(center);
            }

            // The shared context menu's events and the backpack event are subscribed here and
            // removed in OnDisable, so only an enabled screen reacts to them.
            UI.Get<CommonContextMenu>().OnCmdSelected += ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnSplitStackConfirmed += ContextMenuOnSplitStackConfirmed;
            _inventory.OnBackpackChanged += InventoryOnBackpackChanged;
        }

        /// <summary>
        /// Does the same cleanup as Hide but without UI.Back, so closing the screen by any path
        /// leaves no windows or tabs behind. The monster inspect window is left showing: its
        /// backpack tab hides this screen when the player moves to another of its tabs.
        /// </summary>
        private void OnDisable()
        {
            UI.Drag.Disable();
            _itemsOnFloorView.Hide();
            _objectStoreView.Hide();
            if (UI.IsShowing<CorpseInspectWindow>())
                UI.Hide<CorpseInspectWindow>();
            _shipCargoView.Hide();
            _shuttleCargoView.Hide();
            _autonomousCapsuleView.Hide();
            _questStorageView.Hide();
            _stationExchangeWindow.Hide();
            _lastInteractObstacle?.RefreshVisual();
            _lastInteractObstacle = null;
            _tabsView.RemoveTabs();

            if (_creatures.Player.CreatureData.Health.Alive)
            {
                _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata,
                    _magnumSpaceship,
                    _creatures.Player.CreatureData.Inventory,
                    _difficulty);
                _raidMetadata.WinCondition.CheckItemConditions(_creatures.Player.CreatureData.Inventory,
                    _magnumSpaceship);
            }

            // After cleanup, the HUD vest panel is refreshed and every subscription made in
            // OnEnable is removed.
            UI.Get<DungeonHudScreen>().VestPanel.Refresh();
            UI.Get<CommonContextMenu>().OnCmdSelected -= ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnSplitStackConfirmed -= ContextMenuOnSplitStackConfirmed;
            _inventory.OnBackpackChanged -= InventoryOnBackpackChanged;
        }

        /// <summary>
        /// Only goes back in the UI; the tab and window cleanup happens in OnDisable when the
        /// screen is deactivated.
        /// </summary>
        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back(false);
        }

        /// <summary>
        /// The common refresh after any item change. It always passes refreshFloor = true, so the
        /// floor tab is kept in step with the player's cell.
        /// </summary>
        public void DragControllerRefreshCallback()
        {
            RefreshItemsList(true);
        }

        /// <summary>
        /// Control-click moves the item according to where its storage is. From an equipment slot,
        /// it unequips into the inventory. From a storage outside the player's inventory, it takes
        /// or equips. From the player's own storages, it drops into the selected tab, or onto the
        /// floor if no tab accepts it. Locked and implicit items are refused with EmptyAttack.
        /// </summary>
        private void DragControllerControlClickCallback(ItemSlot obj)
        {
            if (obj.Item.Locked || obj.Item.IsImplicit)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EmptyAttack, true);
                return;
            }

            var item = obj.Item;

            void PlayEquipSound()
            {
                if (item.Is<WeaponRecord>())
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                        .Instance
                        .EquipWeapon, true);
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                        SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem, true, _takeItemPauseAfter);
                }
            }

            // Reports a ControlClick interaction, which propagates HandAction and ends the turn
            // because it is not ReloadWeapon, and then refreshes every view.
            void End()
            {
                DragControllerInteractionCallback(InventoryInteractionType.ControlClick);
                DragControllerRefreshCallback();
            }

            if (_inventory.Slots.IndexOf(obj.Storage) != -1)
            {
                // If unequipping fails, there is no return here, and the item goes on to the
                // selected-tab or floor path below.
                if (_inventory.Unequip(item))
                {
                    PlayEquipSound();
                    End();
                    return;
                }
            }
            else if (_inventory.Storages.IndexOf(obj.Storage) == -1)
            {
                // End runs even when TakeOrEquip fails, so the turn is spent; only the equip sound
                // depends on success.
                if (_inventory.TakeOrEquip(item))
                {
                    PlayEquipSound();
                }

                End();
                return;
            }

            var selectedTab = _tabsView.FirstSelectedTab();
            if (selectedTab == null || !selectedTab.DropItemInTab(item))
            {
                PlayerInteractionSystem.DropItemFromInventory(_creatures, _itemsOnFloor, item);
            }

            End();
        }

        /// <summary>
        /// Plays the weapon or take sound and drops the item onto the player's floor. Ending the
        /// turn is left to the caller; the context menu Drop case follows this with
        /// DragControllerInteractionCallback and a refresh.
        /// </summary>
        public void DragControllerDropOutsideCallback(BasePickupItem item)
        {
            if (item.Is<WeaponRecord>())
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .EquipWeapon, true);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance
                    .TakeItem, true, _takeItemPauseAfter);
            }

            PlayerInteractionSystem.DropItemFromInventory(_creatures, _itemsOnFloor, item);
        }

        /// <summary>
        /// Propagates HandAction for every interaction. For ReloadWeapon, it starts a reload of the
        /// item under the cursor, with the dragged item as the second argument, and does not end
        /// the turn. Every other interaction type ends the turn.
        /// </summary>
        public void DragControllerInteractionCallback(InventoryInteractionType interactionType)
        {
            DragController dragController = UI.Drag;
            _creatures.Player.CreatureData.EffectsController
                .PropagateAction(PlayerActionHappened.HandAction);

            if (interactionType == InventoryInteractionType.ReloadWeapon)
            {
                _creatures.Player.StartReload(dragController.SlotUnderCursor.Item,
                    dragController.DraggableItem);
            }
            else
            {
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// Dragging may begin only while the player's turn can be processed.
        /// </summary>
        private bool DragControllerCanBeginDragCallback()
        {
            return TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures);
        }

        /// <summary>
        /// Moves every item in source whose Id equals itemId into target. Matches are collected
        /// first so source.Items is not iterated while items leave it. Items that TryPutItem
        /// rejects stay in source. Nothing happens when source is null or is the target.
        /// </summary>
        private void DragControllerShiftClickToStorageCallback(string itemId, ItemStorage source,
            ItemStorage target)
        {
            if (source == null || source == target)
                return;

            var dupes = new List<BasePickupItem>();
            foreach (var item in source.Items)
            {
                if (item.Id.Equals(itemId))
                {
                    dupes.Add(item);
                }
            }

            foreach (var item in dupes)
            {
                target.TryPutItem(item, CellPosition.Zero, false, true);
            }
        }

        /// <summary>
        /// Resolves the target storage from the tab: an ItemStorage content is used directly, and a
        /// CorpseStorage resolves to that corpse's backpack store. It then moves matching items as
        /// the storage variant does. For ship or station cargo, a rejected item makes the storage
        /// grow by one row and is added with reshuffle. Other targets leave rejected items in
        /// source.
        /// </summary>
        private void DragControllerShiftClickToTabCallback(string itemId, ItemStorage source, ItemTab itemTab)
        {
            if (source == null)
                return;

            var target = itemTab.Content as ItemStorage;
            if (itemTab.Content is CorpseStorage corpseStorage)
            {
                target = corpseStorage.CreatureData.Inventory.BackpackStore;
            }

            if (target == source)
                return;

            var dupes = new List<BasePickupItem>();
            foreach (var item in source.Items)
            {
                if (item.Id.Equals(itemId))
                {
                    dupes.Add(item);
                }
            }

            foreach (var item in dupes)
            {
                if (!target.TryPutItem(item, CellPosition.Zero, false, true))
                {
                    if (target.Source == ItemStorageSource.ShipCargo ||
                        target.Source == ItemStorageSource.StationCargo)
                    {
                        target.ExpandHeight(1);
                        target.AddItemAndReshuffleOptional(item);
                    }
                }
            }
        }

        /// <summary>
        /// Each exchanged item goes into the raid station's stash, which grows in height as needed.
        /// Then every view is refreshed, including the floor tab.
        /// </summary>
        private void ExchangePageOnItemsExchanged(List<BasePickupItem> items)
        {
            var station = _stations.Get(_raidMetadata.StationId);
            foreach (var item in items)
            {
                station.Stash.ExpandHeightAndPutItem(item);
            }

            RefreshItemsList();
        }

        /// <summary>
        /// Items from the station go to the raid mercenary's inventory; any that do not fit are
        /// added to the player-cell floor storage with reshuffle.
        /// </summary>
        private void ExchangePageOnTransferItemsFromStation(List<BasePickupItem> items)
        {
            var floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);

            foreach (var item in items)
            {
                if (!_mercenaries.MercenaryInRaid.CreatureData.Inventory.TakeOrEquip(item))
                {
                    floor.Storage.AddItemAndReshuffle(item);
                }
            }

            RefreshItemsList();
        }

        /// <summary>
        /// Collects every backpack item that TradeSystem accepts for this station and its owner
        /// faction, then puts them into the stash. Collecting first keeps the backpack from being
        /// iterated while items leave it. Items that are not valid stay in the backpack.
        /// </summary>
        private void ExchangePageOnTransferItemsToStation()
        {
            var station = _stations.Get(_raidMetadata.StationId);
            var faction = _factions.Get(station.OwnerFactionId);

            var items = new List<BasePickupItem>();

            foreach (var item in _mercenaries.MercenaryInRaid.CreatureData.Inventory.BackpackStore.Items)
            {
                if (!TradeSystem.IsValidItem(faction, station, item.Id))
                    continue;

                items.Add(item);
            }

            foreach (var item in items)
            {
                station.Stash.ExpandHeightAndPutItem(item);
            }

            RefreshItemsList();
        }

        /// <summary>
        /// Purchased items follow the same route as transfers from the station: into the raid
        /// mercenary's inventory, or onto the floor at the player's cell when they do not fit.
        /// </summary>
        private void CargoTradePageOnItemsPurchased(List<BasePickupItem> items)
        {
            var floor = _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position);

            foreach (var item in items)
            {
                if (!_mercenaries.MercenaryInRaid.CreatureData.Inventory.TakeOrEquip(item))
                {
                    floor.Storage.AddItemAndReshuffle(item);
                }
            }

            RefreshItemsList();
        }

        /// <summary>
        /// Uses the device, then recomputes fog and minimap before the inventory refresh. The turn
        /// ends only if spendTurn is true. InteractWithCharacter reaches this either directly or
        /// through the confirmation dialog's Yes.
        /// </summary>
        private void ExecuteDeviceUsage(BasePickupItem item, bool spendTurn)
        {
            ItemInteractionSystem.UseDevice(_mercenaries, _mapController, _mapObstacles,
                _creatures, item);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            DragControllerRefreshCallback();

            if (spendTurn)
            {
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// Builds the context menu for a slot. Each command is added with its localized label
        /// "ui.context.{command}" and its enum value as the bound id, and cmdsCount counts them.
        /// The menu is shown only if at least one command was added. Locked and implicit items get
        /// no menu, though _contextMenuItemSlot is already set by then.
        /// </summary>
        private void DragControllerShowContextMenuCallback(ItemSlot obj)
        {
            int cmdsCount = 0;
            var item = obj.Item;
            var breakableItemComponent = item.Comp<BreakableItemComponent>();
            bool hideTakeCMD = false;

            var weaponComponent = item.Comp<WeaponComponent>();
            var weaponRecord = item.Record<WeaponRecord>();
            var contextMenu = UI.Get<CommonContextMenu>();
            _contextMenuItemSlot = obj;
            bool hasActionCommand = false;

            if (item.Locked || item.IsImplicit)
                return;

            void AppendCommand(ContextMenuCommand command)
            {
                cmdsCount++;
                contextMenu.SetupCommand(Localization.Get($"ui.context.{command}"), (int)command);
            }

            // In any input mode other than KeyboardAndMouse, Take is the first entry for every
            // item, and hideTakeCMD stops the storage-source check below from adding it again.
            if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                hideTakeCMD = true;

                cmdsCount++;
                contextMenu.SetupCommand(Localization.Get($"ui.context.{ContextMenuCommand.Take}"),
                    (int)ContextMenuCommand.Take);
            }

            if (item.Is<FixationMedicineRecord>())
            {
                AppendCommand(ContextMenuCommand.FixWound);
            }

            if (item.Is<ConsumableRecord>())
            {
                ConsumableRecord consumable = item.Record<ConsumableRecord>();
                hasActionCommand = true;

                // For Alcohol, Food, Drink and Pills, the menu offers Eat, or, when the player has
                // WoundEffectNoFood, a no_food entry bound to None with false as the extra
                // argument. Drinks also get RemoveFire. Every other consumable class gets Use. Any
                // consumable sets hasActionCommand.
                switch (consumable.ItemClass)
                {
                    case ItemClass.Alcohol:
                    case ItemClass.Food:
                    case ItemClass.Drink:
                    case ItemClass.Pills:
                    {
                        if (_creatures != null &&
                            _creatures.Player.CreatureData.EffectsController.HasAnyEffect<WoundEffectNoFood>())
                        {
                            cmdsCount++;
                            contextMenu.SetupCommand(Localization.Get("ui.context.no_food"),
                                (int)ContextMenuCommand.None, false);
                        }
                        else
                        {
                            AppendCommand(ContextMenuCommand.Eat);
                        }

                        if (consumable.ItemClass == ItemClass.Drink)
                            AppendCommand(ContextMenuCommand.RemoveFire);
                        break;
                    }
                    default:
                        AppendCommand(ContextMenuCommand.Use);
                        break;
                }
            }

            if (item.Is<RepairRecord>())
            {
                AppendCommand(ContextMenuCommand.Repair);
            }

            // ApplySkull is offered only while the mercenary has no ultimate. A device with the
            // "BreakPact" use effect offers RemoveSkull only while the mercenary has one, and
            // other devices offer Use.
            if (item.Is<SkullRecord>() && !_creatures.Player.Mercenary.CreatureData.HasUltimate)
            {
                AppendCommand(ContextMenuCommand.ApplySkull);
            }

            if (item.Is<DeviceRecord>())
            {
                var record = item.Record<DeviceRecord>();
                if (record.UseEffect.ContainsKey("BreakPact"))
                {
                    if (_creatures.Player.Mercenary.CreatureData.HasUltimate)
                        AppendCommand(ContextMenuCommand.RemoveSkull);
                }
                else
                    AppendCommand(ContextMenuCommand.Use);
            }

            // ExpGainer and placeable-device Use entries are added only when no earlier action
            // command has been set. The placeable case also requires that the raid is not a
            // station visit and that the item is not use-restricted.
            if (item.Is<ExpGainerRecord>() && !hasActionCommand)
            {
                hasActionCommand = true;
                AppendCommand(ContextMenuCommand.Use);
            }

            if (!hasActionCommand && !_raidMetadata.StationVisit && item.Is<PlaceableDeviceRecord>() &&
                !item.IsUseRestricted)
            {
                hasActionCommand = true;
                AppendCommand(ContextMenuCommand.Use);
            }

            // Items in floor, object, station cargo or ship cargo storage get Take, and Equip if
            // they are wearable; weapons there get no Equip. Outside those storages, a weapon or
            // wearable gets Unequip while it sits in one of the listed equipment slot sources and
            // Equip anywhere else.
            if (item.Storage.Source == ItemStorageSource.Floor
                || item.Storage.Source == ItemStorageSource.Object
                || item.Storage.Source == ItemStorageSource.StationCargo
                || item.Storage.Source == ItemStorageSource.ShipCargo)
            {
                if (!hideTakeCMD)
                    AppendCommand(ContextMenuCommand.Take);

                if (item.Is<ArmorRecord>() || item.Is<VestRecord>() || item.Is<HelmetRecord>() ||
                    item.Is<BackpackRecord>() || item.Is<BootsRecord>() || item.Is<LeggingsRecord>())
                {
                    AppendCommand(ContextMenuCommand.Equip);
                }
            }
            else if (item.Is<WeaponRecord>() || item.Is<ArmorRecord>()
                                             || item.Is<VestRecord>() || item.Is<HelmetRecord>()
                                             || item.Is<BackpackRecord>() || item.Is<LeggingsRecord>() ||
                                             item.Is<BootsRecord>())
            {
                switch (item.Storage.Source)
                {
                    case ItemStorageSource.WeaponSlot:
                    case ItemStorageSource.ArmorSlot:
                    case ItemStorageSource.VestSlot:
                    case ItemStorageSource.HelmetSlot:
                    case ItemStorageSource.BackpackSlot:
                    case ItemStorageSource.LeggingsSlot:
                    case ItemStorageSource.BootsSlot:
                        AppendCommand(ContextMenuCommand.Unequip);
                        break;
                    default:
                    {
                        if (item.Storage.Source != ItemStorageSource.WeaponSlot)
                            AppendCommand(ContextMenuCommand.Equip);

                        break;
                    }
                }
            }

            // Only the "gas_ammo" item can be spilled. X5 is offered only for stacks of at least
            // 5, which matches SpillOnTheFloor refusing counts larger than the stack.
            if (item.Id.Equals("gas_ammo"))
            {
                AppendCommand(ContextMenuCommand.SpillOnTheFloorX1);
                if (item.StackCount >= 5)
                    AppendCommand(ContextMenuCommand.SpillOnTheFloorX5);
            }

            // Reload is offered only for the current weapon when it needs reloading and is not
            // broken. UnloadAmmo is offered for weapons that use ammo, do not self-charge and hold
            // more than zero rounds. Amputate is offered when the record allows it, the weapon is
            // not broken and the raid is not a station visit. These checks read
            // breakableItemComponent, so weapons are expected to carry one.
            if (weaponComponent != null)
            {
                if (weaponComponent.NeedReload && !breakableItemComponent.IsBroken &&
                    item.Equals(_creatures.Player.CreatureData.Inventory.CurrentWeapon))
                {
                    AppendCommand(ContextMenuCommand.Reload);
                }

                if (!weaponComponent.IsSelfcharging && weaponComponent.RequireAmmo &&
                    weaponComponent.CurrentAmmo > 0)
                {
                    AppendCommand(ContextMenuCommand.UnloadAmmo);
                }

                if (weaponRecord.MeleeCanAmputate && !breakableItemComponent.IsBroken && !_raidMetadata.StationVisit)
                {
                    AppendCommand(ContextMenuCommand.Amputate);
                }
            }

            if (item.IsStackable && item.StackCount > 1)
            {
                contextMenu.AddSplitStacksCommand(item);
            }

            // Stacks larger than one get DisassembleX1 and DisassembleAll; single items get plain
            // Disassemble.
            if (ItemInteractionSystem.CanDisassemble(item))
            {
                if (item.IsStackable && item.StackCount > 1)
                {
                    AppendCommand(ContextMenuCommand.DisassembleX1);
                    AppendCommand(ContextMenuCommand.DisassembleAll);
                }
                else
                {
                    AppendCommand(ContextMenuCommand.Disassemble);
                }
            }

            // Items in Floor storage are already on the floor, so Drop is not offered for
            // them.
            if (item.Storage.Source != ItemStorageSource.Floor)
                AppendCommand(ContextMenuCommand.Drop);

            // The menu is shown with background order -1, and a click on the background goes back
            // and closes it.
            if (cmdsCount > 0)
            {
                UI.Chain<CommonContextMenu>()
                    .Show()
                    .SetBackgroundOrder(-1)
                    .SetBackOnBackgroundClick(true);
            }
        }

        /// <summary>
        /// Runs the command picked in the shared context menu against the current item of
        /// _contextMenuItemSlot. Most cases call the matching action and then propagate HandAction,
        /// whether or not the action succeeded. Disassembly also calls TryUnloadWeapon on the same
        /// item afterwards. Drop chains the drop sound and floor drop, an interaction report that
        /// ends the turn, and a refresh.
        /// </summary>
        private void ContextMenuOnCmdSelected(int bindValue)
        {
            BasePickupItem item = _contextMenuItemSlot.Item;
            var value = (ContextMenuCommand)bindValue;
            var player = _creatures.Player;
            switch (value)
            {
                case ContextMenuCommand.Drop:
                    DragControllerDropOutsideCallback(item);
                    DragControllerInteractionCallback(InventoryInteractionType.DropOutside);
                    DragControllerRefreshCallback();
                    break;
                case ContextMenuCommand.Take:
                    Take(item, true);
                    break;
                case ContextMenuCommand.Take_To_Drag:
                    TakeToDrag(_contextMenuItemSlot);
                    break;
                case ContextMenuCommand.Equip:
                    Equip(item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Reload:
                    Reload(item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.UnloadAmmo:
                    TryUnloadWeapon(item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Use:
                    InteractWithCharacter(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.FixWound:
                    FixWound(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Amputate:
                    Amputate(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Disassemble:
                case ContextMenuCommand.DisassembleAll:
                case ContextMenuCommand.DisassembleX1:
                    // For example, DisassembleX1 gives 1, while Disassemble and DisassembleAll
                    // give -1; the value is cast to short before the call.
                    int disassembleCount = value == ContextMenuCommand.DisassembleX1 ? 1 : -1;
                    DisassembleItem(item, (short)disassembleCount, true);
                    TryUnloadWeapon(item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Eat:
                    InteractWithCharacter(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.RemoveFire:
                    RemoveFire(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Unequip:
                    Unequip(item);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.Repair:
                    UI.Drag.StartRepairMode(_contextMenuItemSlot);
                    break;
                case ContextMenuCommand.SpillOnTheFloorX1:
                    SpillOnTheFloor(item, 1);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.SpillOnTheFloorX5:
                    SpillOnTheFloor(item, 5);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
                case ContextMenuCommand.ApplySkull:
                    // Opens ManageSkullWindow with the item. When the window's callback runs with
                    // the chosen item, it removes that item from its storage and refreshes the
                    // lists. It then records the skull against the mercenary's profile, adds the
                    // ultimate perk, and applies the story effects. Finally it plays the apply
                    // sound and refreshes the HUD's ultimate perk.
                    UI.Chain<ManageSkullWindow>()
                        .Invoke(v => v.Configure(item, (a) =>
                        {
                            var skullRecord = a.Record<SkullRecord>();
                            a.Storage.Remove(a);

                            RefreshItemsList();
                            _mercenaries.MercToUltimateSkulls.Add(player.Mercenary.ProfileId, skullRecord.Id);
                            PerkSystem.AddUltimatePerk(skullRecord.PerkId, skullRecord.Id, player.Mercenary, _perkFactory);
                            StorySystem.ApplySkull(_storyTriggers, _stations, _missions, _factions, _spaceTime,
                                _travelMetadata, a);
                            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(player.GetSoundContext(),
                                SingletonMonoBehaviour<SoundsStorage>.Instance.SkullApply);
                            UI.Get<DungeonHudScreen>().RefreshUltimatePerk();
                        }))
                        .Show();
                    break;
                case ContextMenuCommand.RemoveSkull:
                    InteractWithCharacter(item, true);
                    player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    break;
            }

            // Every command except Take_To_Drag pauses the drag controller with 0.1f; Take_To_Drag
            // is left out because it has just started a drag through UI.Drag.
            if (value != ContextMenuCommand.Take_To_Drag)
                UI.Drag.Pause(0.1f);
        }
        

        /// <summary>
        /// Splits the stack by creating a fresh item with the same Id. The original keeps rightVal
        /// and the new item gets leftVal, so splitting a stack of 10 into 3 and 7 leaves 7 in the
        /// slot and 3 in the new item. The new item is marked not examined, copies the original's
        /// expire time, and goes through TrySplitUsable. It is put into the original's storage, or
        /// onto the player-cell floor storage if that fails.
        /// </summary>
        void ContextMenuOnSplitStackConfirmed(int leftVal, int rightVal)
        {
            var item = _contextMenuItemSlot.Item;
            var split = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(item.Id);
            item.StackCount = (short)rightVal;
            split.StackCount = (short)leftVal;
            split.ExaminedItem = false;
            split.CopyExpireTime(item);
            ItemInteractionSystem.TrySplitUsable(item, split);

            if (!item.Storage.TryPutItem(split, CellPosition.Zero, false, true))
            {
                var pos = _creatures.Player.CreatureData.Position;
                var floor = _itemsOnFloor.GetOrCreate(pos);
                floor.Storage.TryPutItem(split, CellPosition.Zero, false, true);
            }

            RefreshItemsList();
        }

        /// <summary>
        /// Sets the backpack scrollbar's value to 1 whenever the backpack changes and defers the
        /// visual update to the scrollbar.
        /// </summary>
        void InventoryOnBackpackChanged()
        {
            _backpackScrollbar.Value = 1f;
            _backpackScrollbar.UpdateVisualDeferred();
        }
    }
}
