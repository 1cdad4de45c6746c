/*
 * Shows a dead creature's belongings and body in a dungeon window opened alongside the inventory
 * screen. It has two pages: the backpack grid with equipment slots, and the wound slots that can
 * be amputated. Refresh opens, switches or closes the window for an item tab holding a
 * CorpseStorage. Configure binds that corpse's inventory, fills the texts and wound slots, and
 * subscribes RefreshSlots to inventory changes. The remembered page decides what the disassembly
 * button does: disassemble every item, or amputate every wound slot. Both actions end the player's
 * turn and propagate a hand action to the player's effects.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class CorpseInspectWindow : MonoBehaviour, IItemTabTargetWindow, IWoundSlotCanAmputate, IProcessable
    {
        // OUTER
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private CommonButton _takeAllButton;
        [SerializeField] private ItemGrid _itemGrid;
        [SerializeField] private TextMeshProUGUI _corpseCaption;
        [SerializeField] private InspectWindowHeaderButton _itemsButton;
        [SerializeField] private InspectWindowHeaderButton _bodyPartsButton;
        [SerializeField] private DisassemblyCorpseButton _disassemblyCorpseButton;
        [SerializeField] private CommonScrollBar _scrollbar;

        // ITEMS
        [SerializeField] protected ItemSlot _primarySlot;
        [SerializeField] protected ItemSlot _secondarySlot;
        [SerializeField] protected ItemSlot _backpackSlot;
        [SerializeField] protected ItemSlot _vestSlot;
        [SerializeField] protected ItemSlot _armorSlot;
        [SerializeField] protected ItemSlot _helmetSlot;
        [SerializeField] protected ItemSlot _leggingsSlot;
        [SerializeField] protected ItemSlot _bootsSlot;
        [SerializeField] protected Image _characterImage;
        [SerializeField] private Image _implantsWarning;
        [SerializeField] private TextMeshProUGUI _corpseDesc;
        [SerializeField] private GameObject _descBlock;
        [SerializeField] protected Transform _resistsParent;

        // WOUNDS
        [SerializeField] private TextMeshProUGUI _health;
        [SerializeField] private TextMeshProUGUI _activity;
        [SerializeField] private TextMeshProUGUI _actionPoints;
        [SerializeField] private Image _woundsCharacterImage;
        [SerializeField] private Image _woundsCharacterLinesImage;
        [SerializeField] private Pool _woundSlotsPool;
        [SerializeField] private Transform _woundSlotsParent;
        [SerializeField] private Color _currentHealthColor = Color.white;
        /// <summary>
        /// Passed as the last argument when the search-corpse sound is played in Refresh.
        /// </summary>
        [SerializeField] private float _searchCorpsePauseAfter = -0.4f;

        /// <summary>
        /// Wound slot views currently taken from _woundSlotsPool. ClearWoundSlots gives them back
        /// and removes their click handlers before each rebuild.
        /// </summary>
        private readonly List<CustomWoundSlot> _woundSlots = new List<CustomWoundSlot>();

        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly TurnMetadata _turnMetadata;
        [Inject] private readonly Statistics _statistics;

        // STATE
        private ActiveCorpseScreenPage _currentPage;
        private Inventory _inventory;
        private CorpseStorage _corpseStorage;

        /// <summary>
        /// Scratch lists reused for every wound slot in RefreshWoundSlots to gather that slot's
        /// wounds and implicit augment effects. They are cleared before each slot is filled.
        /// </summary>
        private readonly List<BodyPartWound> _woundsCache = new List<BodyPartWound>();
        private readonly List<ImplicitAugEffect> _implicitCache = new List<ImplicitAugEffect>();

        public CorpseStorage CorpseStorage => _corpseStorage;

        /// <summary>
        /// The swap-weapon key is handled here only while no item is being dragged. It refreshes
        /// the inventory list and stops further input processing. Every other key goes to the
        /// dungeon HUD hotkey map, which may set interruptProcessing itself.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            var input = SingletonMonoBehaviour<InputController>.Instance;
            if (input.IsKeyDown("SwapWeapon") && !UI.Drag.IsDragging)
            {
                PlayerInteractionSystem.SwapWeapon(_creatures);
                UI.Get<InventoryScreen>().RefreshItemsList(true);
                interruptProcessing = true;
                return;
            }

            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        public void Hide()
        {
            UI.Hide<CorpseInspectWindow>();
        }

        /// <summary>
        /// Acts only when the visibility or the bound corpse has to change. Example: open on corpse
        /// A, then called with show true for corpse B. The storages differ, so the window is
        /// hidden, then configured for B and shown again. If the tab content is not a
        /// CorpseStorage, newStorage is null and the window is hidden.
        /// </summary>
        public void Refresh(bool show, ItemTab tab)
        {
            var newStorage = (tab.Content as CorpseStorage);
            if (show != gameObject.activeSelf || _corpseStorage != newStorage)
            {
                if (!show || _corpseStorage != newStorage)
                {
                    UI.Hide<CorpseInspectWindow>();
                }

                if (show)
                {
                    // Configure runs inside the chain, so the new storage is bound when the window
                    // is shown. The window is grouped with the inventory screen.
                    UI.Chain<CorpseInspectWindow>()
                        .Invoke(v => v.Configure(tab.Content as CorpseStorage))
                        .Show(true).AttachToGroup<InventoryScreen>().SetBackOnBackgroundClick(true);
                    _scrollbar.Value = 1;
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                            .Instance.SearchCorpse, true,
                        _searchCorpsePauseAfter);

                    // A silent select only sets the page to Backpack through the handler wired in
                    // Awake; it skips the full ItemsButtonOnSelected refresh.
                    _itemsButton.SelectSilent();
                }
            }
        }

        /// <summary>
        /// Sets _corpseStorage and _inventory, which RefreshSlots, CanDisassembly and the
        /// amputation code all read. It must run before any of them do real work. The caption is
        /// the creature's localized name with a colored first letter, followed by the corpse label
        /// in parentheses.
        /// </summary>
        public void Configure(CorpseStorage corpseStorage)
        {
            _corpseStorage = corpseStorage;
            _inventory = corpseStorage.CreatureData.Inventory;

            _corpseCaption.text = FormatHelper.ColorFirstLetter(
                                      Localization.Get("monster." + corpseStorage.CreatureData.LocalizationId + ".name"),
                                      Colors.White)
                                  + " (" +
                                  Localization.Get("ui.label.corpse") + ")";
            Localization.ActualizeFontAndSize(_corpseCaption, TextContext.WindowCaption);

            _corpseDesc.text = FormatHelper.ConvertBrToNewLine(Localization.Get("monster." +
                corpseStorage.CreatureData.LocalizationId + ".desc"));
            Localization.ActualizeFontAndSize(_corpseDesc, TextContext.LongText);

            RefreshCorpseWoundsAndView();

            _itemGrid.gameObject.SetActive(true);
            _takeAllButton.gameObject.SetActive(true);
            _disassemblyCorpseButton.gameObject.SetActive(true);

            // add items
            _itemGrid.Initialize(_inventory.BackpackStore);
            RefreshSlots();
            RefreshImplantsWarning();

            // refresh slots
            _inventory.OnWeightChanged -= RefreshSlots;
            _inventory.OnBodyEquipmentSlotChanged -= RefreshSlots;
            _inventory.OnWeightChanged += RefreshSlots;
            _inventory.OnBodyEquipmentSlotChanged += RefreshSlots;

            _resistsParent.gameObject.SetActive(false);
            _descBlock.gameObject.SetActive(false);
            // The scrollbar appears only when the backpack grid is taller than 3 rows.
            _scrollbar.gameObject.SetActive(_inventory.BackpackStore.Height > 3);
        }

        /// <summary>
        /// Amputation needs the player to carry an amputation weapon. This window passes itself to
        /// every wound slot as the checker.
        /// </summary>
        public bool CanAmputate()
        {
            return _creatures.Player.CreatureData.Inventory.GetFirstAmputationWeapon() != null;
        }

        /// <summary>
        /// Puts the item into the tab corpse's own inventory through TakeOrEquip and returns
        /// whether that succeeded.
        /// </summary>
        public bool DropItemInTab(BasePickupItem item, ItemTab tab)
        {
            // override for take all
            return (tab.Content as CorpseStorage).CreatureData.Inventory.TakeOrEquip(item, true);
        }

        /// <summary>
        /// Returns at once before Configure has bound a corpse. Otherwise it redraws the corpse and
        /// the grid. It hides each equipment slot view whose inventory slot has zero width, binds
        /// the remaining views, and updates the disassembly button.
        /// </summary>
        public void RefreshSlots()
        {
            if (_corpseStorage == null)
            {
                return;
            }

            _corpseStorage.RefreshVisual();
            _itemGrid.Initialize(_itemGrid.Storage);

            // armor
            _armorSlot.gameObject.SetActive(_inventory.ArmorSlot.Width > 0);
            _helmetSlot.gameObject.SetActive(_inventory.HelmetSlot.Width > 0);
            _leggingsSlot.gameObject.SetActive(_inventory.LeggingsSlot.Width > 0);
            _bootsSlot.gameObject.SetActive(_inventory.BootsSlot.Width > 0);

            // container
            _backpackSlot.gameObject.SetActive(_inventory.BackpackSlot.Width > 0);
            _vestSlot.gameObject.SetActive(_inventory.VestSlot.Width > 0);

            // weapons
            _primarySlot.gameObject.SetActive(_inventory.PrimarySlot.Width > 0);
            _secondarySlot.gameObject.SetActive(_inventory.SecondarySlot.Width > 0);

            _armorSlot.Initialize(_inventory.ArmorSlot.First, _inventory.ArmorSlot, ItemSlot.DisplayMode.Item);
            _helmetSlot.Initialize(_inventory.HelmetSlot.First, _inventory.HelmetSlot, ItemSlot.DisplayMode.Item);
            _leggingsSlot.Initialize(_inventory.LeggingsSlot.First, _inventory.LeggingsSlot, ItemSlot.DisplayMode.Item);
            _bootsSlot.Initialize(_inventory.BootsSlot.First, _inventory.BootsSlot, ItemSlot.DisplayMode.Item);
            _backpackSlot.Initialize(_inventory.BackpackSlot.First, _inventory.BackpackSlot, ItemSlot.DisplayMode.Item);
            _vestSlot.Initialize(_inventory.VestSlot.First, _inventory.VestSlot, ItemSlot.DisplayMode.Item);

            var primary = _inventory.PrimarySlot.First;
            var secondary = _inventory.SecondarySlot.First;
            // An empty weapon slot is shown through InitializeEmpty. A held weapon is bound to the
            // storage the item reports as its own.
            if (primary == null)
            {
                _primarySlot.InitializeEmpty(_inventory.PrimarySlot);
            }
            else
            {
                _primarySlot.Initialize(primary, primary.Storage, ItemSlot.DisplayMode.Item);
            }

            if (secondary == null)
            {
                _secondarySlot.InitializeEmpty(_inventory.SecondarySlot);
            }
            else
            {
                _secondarySlot.Initialize(secondary, secondary.Storage, ItemSlot.DisplayMode.Item);
            }

            _disassemblyCorpseButton.Refresh(CanDisassembly(), _currentPage);
        }

        /// <summary>
        /// Both header buttons have two paths. A normal selection refreshes that page's content; a
        /// silent selection only records the page and updates the disassembly button.
        /// </summary>
        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _takeAllButton.OnClick += TakeAllButtonOnClick;
            _itemsButton.OnSelected += ItemsButtonOnSelected;
            _itemsButton.OnSilentSelected += () => SetActivePage(ActiveCorpseScreenPage.Backpack);
            _bodyPartsButton.OnSelected += BodyPartsButtonOnOnSelected;
            _bodyPartsButton.OnSilentSelected += () => SetActivePage(ActiveCorpseScreenPage.BodyParts);
            _disassemblyCorpseButton.OnClicked += DisassemblyButtonClick;
        }

        /// <summary>
        /// If the inventory screen is not open, it is opened and grouped with this window. Then the
        /// handler for the remembered page runs again so that page is refreshed on every enable.
        /// </summary>
        private void OnEnable()
        {
            if (!UI.IsShowing<InventoryScreen>())
            {
                UI.Chain<InventoryScreen>().Show(true).AttachToGroup<CorpseInspectWindow>()
                    .SetBackOnBackgroundClick(true);
            }

            switch (_currentPage)
            {
                case ActiveCorpseScreenPage.Backpack:
                    ItemsButtonOnSelected();
                    break;
                case ActiveCorpseScreenPage.BodyParts:
                    BodyPartsButtonOnOnSelected();
                    break;
            }
        }

        private void RefreshCorpseWoundsAndView()
        {
            // The actor record for the corpse's ActorId supplies the dummy sprites drawn on both
            // pages. Wound slots are built with interaction on, so clicking one tries to amputate
            // it.
            var actor = Data.Actors.GetRecord(CorpseStorage.CreatureData.ActorId).ContentDescriptor as ActorDescriptor;
            RefreshWoundSlots(_corpseStorage.CreatureData.WoundSlotMap,
                CorpseStorage.CreatureData.EffectsController,
                true);

            _characterImage.sprite = actor.InventoryDummySprite;
            _characterImage.SetNativeSize();

            _woundsCharacterImage.sprite = actor.InventoryDummySprite;
            _woundsCharacterImage.SetNativeSize();

            _woundsCharacterLinesImage.sprite = actor.InventoryDummyLinesSprite;
            _woundsCharacterLinesImage.SetNativeSize();

            RefreshImplantsWarning();
        }

        /// <summary>
        /// A corpse always shows 0 out of its base health, the dead label, and its base action
        /// points.
        /// </summary>
        private void BodyPartsButtonOnOnSelected()
        {
            // BASE PROPERTIES
            InitHealthAndState(0, _corpseStorage.CreatureData.BaseHealth,
                Localization.Get("ui.label.dead"),
                _corpseStorage.CreatureData.BaseActionPoints);

            SetActivePage(ActiveCorpseScreenPage.BodyParts);
        }

        /// <summary>
        /// Rebuilds the grid from its current storage, sets the scrollbar to 1, and refreshes the
        /// slots before switching the page.
        /// </summary>
        private void ItemsButtonOnSelected()
        {
            _itemGrid.Initialize(_itemGrid.Storage);
            _scrollbar.Value = 1;
            RefreshSlots();
            _resistsParent.gameObject.SetActive(false);
            _descBlock.gameObject.SetActive(false);
            SetActivePage(ActiveCorpseScreenPage.Backpack);
        }

        /// <summary>
        /// The page must be stored before the button refresh, because CanDisassembly branches on
        /// it.
        /// </summary>
        private void SetActivePage(ActiveCorpseScreenPage activeCorpseScreenPage)
        {
            _currentPage = activeCorpseScreenPage;
            _disassemblyCorpseButton.Refresh(CanDisassembly(), _currentPage);
        }

        /// <summary>
        /// Does nothing when the corpse inventory is empty. Otherwise the inventory screen moves
        /// the items.
        /// </summary>
        private void TakeAllButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_inventory.Empty)
            {
                return;
            }

            UI.Get<InventoryScreen>().TakeAllFromCorpse();
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back();
        }

        /// <summary>
        /// Health reads like "0/40 hp", with only the current value colored. Action points come
        /// from a localization key built from the number: 3 gives "ui.actionpoints.pt3".
        /// </summary>
        private void InitHealthAndState(int health, int maxHealth, string activityState, int actionPoints)
        {
            _health.text = FormatHelper.WrapInColor(health.ToString(), _currentHealthColor) + "/" +
                           maxHealth + " hp";
            _activity.text = activityState;
            _actionPoints.text =
                Localization.Get($"ui.actionpoints.pt{actionPoints}");

            Localization.ActualizeFontAndSize(_health, TextContext.None);
            Localization.ActualizeFontAndSize(_activity, TextContext.None);
            Localization.ActualizeFontAndSize(_actionPoints, TextContext.None);
        }

        /// <summary>
        /// Builds one pooled view for each key in the wound slot map. Each view is placed at its
        /// descriptor's SlotPosition and filled with the BodyPartWound and ImplicitAugEffect
        /// entries whose slot id matches. The views are kept in _woundSlots.
        /// </summary>
        private void RefreshWoundSlots(Dictionary<string, ImplantSocketData> woundSlots,
            EffectsController effectsController,
            bool allowInteraction)
        {
            // Returning the old views first also drops their click handlers, so a rebuild does not
            // subscribe a view twice.
            ClearWoundSlots();

            foreach (var pair in woundSlots)
            {
                var slotRecord = Data.WoundSlots.GetRecord(pair.Key);
                var slotDescriptor = slotRecord.ContentDescriptor as WoundSlotDescriptor;

                var reusable = _woundSlotsPool.Take();
                var woundSlot = reusable.GetComponent<CustomWoundSlot>();
                woundSlot.transform.SetParent(_woundSlotsParent, false);
                ((RectTransform)woundSlot.transform).localPosition = slotDescriptor.SlotPosition;

                // collect effects for slot
                _woundsCache.Clear();
                _implicitCache.Clear();
                // Every effect is scanned once per slot, so the work grows with slots times
                // effects.
                foreach (var effect in effectsController)
                {
                    if (effect is BodyPartWound wound && wound.WoundSlotId == slotRecord.Id)
                    {
                        _woundsCache.Add(wound);
                    }

                    if (effect is ImplicitAugEffect augment && augment.WoundSlotId == slotRecord.Id)
                    {
                        _implicitCache.Add(augment);
                    }
                }

                woundSlot.Initialize(slotRecord.Id, slotDescriptor, _woundsCache, _implicitCache,
                    _corpseStorage.CreatureData, this, true);
                woundSlot.ConfigureAugment(_corpseStorage.CreatureData);

                // A click handler is added only when interaction is allowed; ClearWoundSlots
                // removes it again.
                if (allowInteraction)
                {
                    woundSlot.OnClicked += WoundSlotOnOnClicked;
                }

                _woundsCache.Clear();
                _woundSlots.Add(woundSlot);
            }
        }

        /// <summary>
        /// InvokeAmputation refreshes, ends the turn and rebuilds the slots whatever the result.
        /// Only the amputation sound depends on success.
        /// </summary>
        private void WoundSlotOnOnClicked(CustomWoundSlot woundSlot)
        {
            InvokeAmputation(AmputateSlot(woundSlot));
        }

        /// <summary>
        /// After either action the button is refreshed, because items or unamputated slots may now
        /// be gone.
        /// </summary>
        private void DisassemblyButtonClick()
        {
            // Items
            if (_currentPage == ActiveCorpseScreenPage.Backpack)
            {
                DisassemblyAllItems();
            }
            // WoundSlots
            else
            {
                InvokeAmputation(AmputateAll());
            }

            _disassemblyCorpseButton.Refresh(CanDisassembly(), _currentPage);
        }

        /// <summary>
        /// Backpack page: true when the inventory has something to disassemble. Body parts page:
        /// true when at least one slot is not amputated and the player has an amputation weapon.
        /// </summary>
        private bool CanDisassembly()
        {
            switch (_currentPage)
            {
                case ActiveCorpseScreenPage.Backpack:
                    return _inventory.HasItemsToDisassemble();
                case ActiveCorpseScreenPage.BodyParts:
                    return HasWoundSlots() && CanAmputate();
            }

            return false;
        }

        /// <summary>
        /// False for an empty list, and also when every view is already amputated.
        /// </summary>
        private bool HasWoundSlots()
        {
            for (int i = 0; i < _woundSlots.Count; i++)
            {
                if (!_woundSlots[i].IsAmputated)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The |= operator keeps the loop going after a success, so every view in _woundSlots is
        /// tried. Each attempt rechecks the weapon and the turn. The result is true if any attempt
        /// succeeded.
        /// </summary>
        private bool AmputateAll()
        {
            if (!HasWoundSlots())
            {
                return false;
            }

            bool anyAmputation = false;

            foreach (var woundSlot in _woundSlots)
            {
                anyAmputation |= AmputateSlot(woundSlot);
            }

            return anyAmputation;
        }

        /// <summary>
        /// Items from all containers are copied into one list first, so the loop does not walk
        /// container collections while DisassembleItem may change them.
        /// </summary>
        private void DisassemblyAllItems()
        {
            bool disassemblyAny = false;
            bool ammoAny = false;
            var allItems = new List<BasePickupItem>();
            foreach (var container in _inventory.AllContainers)
            {
                allItems.AddRange(container.Items);
            }

            for (int i = 0; i < allItems.Count; i++)
            {
                var item = allItems[i];
                if (!ItemInteractionSystem.CanDisassemble(item))
                {
                    continue;
                }

                UI.Get<InventoryScreen>().DisassembleItem(item, -1, false, false);
                // Unloading is tried on each disassembled item. If any unload returns true, the
                // ammo sound plays instead of the empty-attack sound.
                ammoAny |= UI.Get<InventoryScreen>().TryUnloadWeapon(item, false);
                disassemblyAny = true;
            }

            // The sound, the end of turn and the hand action happen only if at least one item was
            // disassembled.
            if (disassemblyAny)
            {
                var sound = ammoAny ? SingletonMonoBehaviour<SoundsStorage>.Instance.AmmoReceived :
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack;
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(sound, false);
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
                _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            }
        }

        /// <summary>
        /// Fails without a side effect when the player has no amputation weapon or the turn cannot
        /// be processed now. The damage type comes from the weapon. The implant drop chance is the
        /// sum of the player's WoundEffectImplantDropChance values. On success the weapon's
        /// breakable component is broken and the corpse amputation statistic goes up.
        /// </summary>
        private bool AmputateSlot(CustomWoundSlot woundSlot)
        {
            if (!CanAmputate())
            {
                return false;
            }

            if (!TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
            {
                return false;
            }

            var player = _creatures.Player;
            var weapon = player.CreatureData.Inventory.GetFirstAmputationWeapon();
            var damageType = DamageSystem.GetDamageType(weapon);
            var implantDropChance = player.CreatureData.EffectsController
                .SumEffectsValue<WoundEffectImplantDropChance>(w => w.Value);
            var success = AmputationSystem.AmputateCorpse(_magnumSpaceship, _mapGrid, _itemsOnFloor,
                _corpseStorage,
                woundSlot.WoundSlotId, player.CreatureData.Inventory, player.CreatureData.Position, damageType,
                implantDropChance);

            if (success)
            {
                if (weapon != null)
                {
                    weapon.Comp<BreakableItemComponent>().Break();
                }

                _statistics.IncreaseStatistic(StatisticType.AmputationCorpse);
            }

            return success;
        }

        /// <summary>
        /// Steps in order: sound on success, inventory list refresh, a silent switch to the body
        /// parts page with its header refresh, end of the player's turn, hand action propagation,
        /// and a rebuild of the wound slots from the corpse's current data.
        /// </summary>
        private void InvokeAmputation(bool successResult)
        {
            if (successResult)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance.Amputation, false);
            }

            UI.Get<InventoryScreen>().RefreshItemsList(true);
            _bodyPartsButton.SelectSilent();
            BodyPartsButtonOnOnSelected();
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            RefreshCorpseWoundsAndView();
        }

        /// <summary>
        /// Each view is cleared and unsubscribed before it goes back to the pool, so a reused view
        /// does not keep this window's click handler.
        /// </summary>
        private void ClearWoundSlots()
        {
            foreach (var woundSlot in _woundSlots)
            {
                woundSlot.Clear();
                woundSlot.OnClicked -= WoundSlotOnOnClicked;
                _woundSlotsPool.Put(woundSlot.gameObject);
            }

            _woundSlots.Clear();
        }

        /// <summary>
        /// The warning shows when the corpse has at least one installed implant or augment.
        /// </summary>
        private void RefreshImplantsWarning()
        {
            var hasImplants = AugmentationSystem.GetInstalledImplantCount(_corpseStorage.CreatureData) > 0 ||
                              AugmentationSystem.GetInstalledAugmentCount(_corpseStorage.CreatureData) > 0;
            _implantsWarning.gameObject.SetActive(hasImplants);
        }

        /// <summary>
        /// Backpack is the default value, so _currentPage starts on the backpack page.
        /// </summary>
        public enum ActiveCorpseScreenPage
        {
            Backpack,
            BodyParts,
        }
    }
}
