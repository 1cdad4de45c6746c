/*
 * Drives the dungeon window that inspects one creature: its equipment and backpack, its body-part
 * wound slots with health, activity and action points, its damage resists, and, for an ally that
 * follows the player, toggles for shooting and following. Configure binds the creature and its
 * inventory and has to run before the window is enabled, because OnEnable subscribes to that
 * inventory and reselects the remembered page, while OnDisable unsubscribes and drops every
 * reference. Three header buttons switch pages, and each selection handler rebuilds its own
 * widgets. On the body-parts page the heal supply window starts a medkit mode; the next wound-slot
 * click fixates wounds, applies the medicine's side effects, consumes the item and ends the
 * player's turn, and a right click or leaving the page cancels the mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Besides being a view, the window serves as the drop target for item tabs, answers the
    /// amputation query for the wound slots it builds, and forwards per-frame hotkey processing to
    /// the dungeon HUD.
    /// </summary>
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class MonsterInspectWindow : MonoBehaviour, IItemTabTargetWindow, IWoundSlotCanAmputate, IProcessable
    {
        /// <summary>
        /// Page that OnEnable reselects when the window is shown again; Configure resets it to
        /// Backpack.
        /// </summary>
        private enum PageType
        {
            /// <summary>
            /// No case in OnEnable handles None, so with this value no header button is selected on
            /// enable.
            /// </summary>
            None,
            Backpack,
            BodyParts,
            AllyCommands
        }

        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private ItemGrid _itemGrid;
        [SerializeField] TextMeshProUGUI _corpseCaption;
        [SerializeField] private InspectWindowHeaderButton _itemsButton;
        [SerializeField] private InspectWindowHeaderButton _bodyPartsButton;
        [SerializeField] private CommonScrollBar _scrollbar;

        /// <summary>
        /// Equipment slots of the non-ally view, filled by RefreshEnemySlots. The ally set further
        /// down is filled by RefreshAllySlots from the same _inventory, so both sets always show
        /// the same equipment.
        /// </summary>
        [SerializeField] protected ItemSlot _primarySlot;
        [SerializeField] protected ItemSlot _secondarySlot;
        [SerializeField] protected ItemSlot _backpackSlot;
        [SerializeField] protected ItemSlot _vestSlot;
        [SerializeField] protected ItemSlot _armorSlot;
        [SerializeField] protected ItemSlot _helmetSlot;
        [SerializeField] protected ItemSlot _leggingsSlot;
        [SerializeField] protected ItemSlot _bootsSlot;
        [SerializeField] protected Image _characterImage;
        [SerializeField] Image _implantsWarning;
        [SerializeField] private TextMeshProUGUI _corpseDesc;
        [SerializeField] private GameObject _descBlock;
        [SerializeField] private CommonScrollBar _descScrollBar;

        [SerializeField] protected Pool _resistIconsPool;
        [SerializeField] protected Transform _resistsParent;
        [SerializeField] private TextMeshProUGUI _health;
        [SerializeField] private TextMeshProUGUI _activity;
        [SerializeField] private TextMeshProUGUI _actionPoints;
        [SerializeField] private Image _woundsCharacterImage;
        [SerializeField] private Image _woundsCharacterLinesImage;
        [SerializeField] private Image _backpackCharacterImage;
        [SerializeField] private Image _allyCharacterImage;
        [SerializeField] private Pool _woundSlotsPool;
        [SerializeField] private Transform _woundSlotsParent;

        [Header("Ally Buttons Settings")]
        [SerializeField] InspectWindowHeaderButton _allyCommandButton;

        [SerializeField] private HealSupplyWindow _healWindow;
        [SerializeField] ToggleAllyStateButton _shootAtWillButton;
        [SerializeField] ToggleAllyStateButton _followButton;
        /// <summary>
        /// Warning blocks that TryShowBackpackWarning and TryShowHealWarning turn on when an
        /// adjacent follower ally cannot have its inventory opened.
        /// </summary>
        [SerializeField] protected RectTransform _backpackWarning;
        [SerializeField] protected TextMeshProUGUI _allyBackpackWarningText;
        [SerializeField] protected Image _backpackWarningIcon;
        [SerializeField] protected RectTransform _healWarning;
        [SerializeField] protected TextMeshProUGUI _allyHealWarningText;
        [SerializeField] protected Image _healWarningIcon;
        /// <summary>
        /// The baron sprite is shown for both the MutatedToBaron and the ChangedMercenary limits;
        /// the run sprite is shown only for RunNoObstacles.
        /// </summary>
        [SerializeField] protected Sprite _baronLimitSprite;
        [SerializeField] protected Sprite _runLimitSprite;

        /// <summary>
        /// Ally copies of the equipment slots, refreshed on ally-tab selection and on every
        /// inventory change through RefreshSlots.
        /// </summary>
        [Header("Ally Inventory Settings")]
        [SerializeField] protected ItemSlot _allyPrimarySlot;

        [SerializeField] protected ItemSlot _allySecondarySlot;
        [SerializeField] protected ItemSlot _allyBackpackSlot;
        [SerializeField] protected ItemSlot _allyVestSlot;
        [SerializeField] protected ItemSlot _allyArmorSlot;
        [SerializeField] protected ItemSlot _allyHelmetSlot;
        [SerializeField] protected ItemSlot _allyLeggingsSlot;
        [SerializeField] protected ItemSlot _allyBootsSlot;

        /// <summary>
        /// Injected services: the creature registry gives the player and the ally checks, the turn
        /// objects gate medkit use, and the qmorphos controller receives medicine side effects.
        /// </summary>
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly TurnMetadata _turnMetadata;
        [Inject] private readonly QmorphosController _qmorphosController;
        [Inject] private readonly Difficulty _difficulty;

        /// <summary>
        /// Colour used only for the current-health number in InitHealthAndState; the slash and
        /// maximum stay uncoloured.
        /// </summary>
        [SerializeField]
        private Color _currentHealthColor = Color.white;

        /// <summary>
        /// Live pooled widgets; they go back to their pools before each rebuild so that pooled
        /// objects are reused and not duplicated.
        /// </summary>
        private readonly List<ResistIcon> _resistIcons = new List<ResistIcon>();
        private readonly List<CustomWoundSlot> _woundSlots = new List<CustomWoundSlot>();
        /// <summary>
        /// Scratch buffers reused for each wound slot in RefreshWoundSlots so that no new list is
        /// allocated per slot.
        /// </summary>
        private readonly List<BodyPartWound> _woundsCache = new List<BodyPartWound>();
        private readonly List<ImplicitAugEffect> _implicitCache = new List<ImplicitAugEffect>();
        /// <summary>
        /// Rebuilt in RefreshResists and handed to every resist icon as the full set of damage
        /// types with their final resist values.
        /// </summary>
        private readonly List<DmgResist> _resistList = new List<DmgResist>();

        private PageType _currentPage;
        private Creature _inspectedCreature;
        private Inventory _inventory;
        /// <summary>
        /// Item chosen in the heal supply window; it is set only while _isApplyMedkitMode is true
        /// and is cleared by StopApplyMedkitMode.
        /// </summary>
        private BasePickupItem _medkitItem;
        private CorpseStorage _corpseStorage;
        private bool _isApplyMedkitMode;
        /// <summary>
        /// True only for the length of OnEnable, so BackpackButtonOnSelected can tell a selection
        /// made there from a click.
        /// </summary>
        private bool _insideOnEnable;

        /// <summary>
        /// interruptProcessing starts false and only the dungeon HUD's hotkey map can set it, so
        /// this window adds no hotkeys of its own.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        /// <summary>
        /// gameObject.SetActive(false) runs OnDisable, which nulls the inventory, corpse storage
        /// and creature; saving them first and restoring them afterwards keeps the binding across a
        /// hide so a later show can subscribe again. The tab argument is not used.
        /// </summary>
        public void Refresh(bool show, ItemTab tab)
        {
            var inventory = _inventory;
            var corpseStorage = _corpseStorage;
            var inspectedCreature = _inspectedCreature;
            gameObject.SetActive(show);
            _inventory = inventory;
            _corpseStorage = corpseStorage;
            _inspectedCreature = inspectedCreature;
        }

        /// <summary>
        /// Binds the creature and fills every page's static content once: caption and description
        /// from the "monster.&lt;id&gt;.name" and "monster.&lt;id&gt;.desc" localization keys, and
        /// the same dummy sprite on four character images, resized to native size. Call it before
        /// enabling the window, because OnEnable reads _inventory.
        /// </summary>
        public void Configure(Creature creature)
        {
            _inspectedCreature = creature;
            _inventory = creature.CreatureData.Inventory;
            _currentPage = PageType.Backpack;
            // Only the first letter of the localized name is coloured white.
            _corpseCaption.text = FormatHelper.ColorFirstLetter(
                Localization.Get("monster." + creature.CreatureData.LocalizationId + ".name"), Colors.White);
            _corpseDesc.text =
                FormatHelper.ConvertBrToNewLine(
                    Localization.Get("monster." + creature.CreatureData.LocalizationId + ".desc"));
            Localization.ActualizeFontAndSize(_corpseCaption, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_corpseDesc, TextContext.LongText);
            // The cast assumes the actor record's descriptor is an ActorDescriptor; any other type
            // throws here.
            var creatureDescriptor =
                (ActorDescriptor)Data.Actors.GetRecord(creature.CreatureData.ActorId).ContentDescriptor;
            _characterImage.sprite = creatureDescriptor.InventoryDummySprite;
            _characterImage.SetNativeSize();
            _woundsCharacterImage.sprite = creatureDescriptor.InventoryDummySprite;
            _woundsCharacterImage.SetNativeSize();
            _woundsCharacterLinesImage.sprite = creatureDescriptor.InventoryDummyLinesSprite;
            _woundsCharacterLinesImage.SetNativeSize();
            _backpackCharacterImage.sprite = creatureDescriptor.InventoryDummySprite;
            _backpackCharacterImage.SetNativeSize();
            _allyCharacterImage.sprite = creatureDescriptor.InventoryDummySprite;
            _allyCharacterImage.SetNativeSize();
            RefreshImplantsWarning();
            // Decides whether the ally-command header is visible before any page is selected.
            InitializeAllyTab();

            // Resists follow equipment changes through OnAllyItemsChanged; OnDisable removes this
            // handler, so each Configure paired with a disable adds and removes exactly one
            // subscription.
            _inspectedCreature.CreatureData.Inventory.OnBodyEquipmentSlotChanged += OnAllyItemsChanged;
        }

        /// <summary>
        /// Puts the item into the inventory of the monster held by the tab, not into this window's
        /// _inventory; the cast throws if the tab content is not a Monster. Returns whatever
        /// TakeOrEquip reports.
        /// </summary>
        public bool DropItemInTab(BasePickupItem item, ItemTab tab)
        {
            return ((Monster)tab.Content).CreatureData.Inventory.TakeOrEquip(item);
        }

        public void Hide()
        {
            UI.Hide<MonsterInspectWindow>();
        }

        /// <summary>
        /// Wound slots get this window in Initialize; returning false means amputation is never
        /// allowed while inspecting a monster.
        /// </summary>
        public bool CanAmputate()
        {
            return false;
        }

        /// <summary>
        /// Handlers are wired once for the object's lifetime, so they stay in place across hide and
        /// show cycles. Only the backpack and body-parts headers have unselect handlers; the
        /// ally-command header has none.
        /// </summary>
        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _itemsButton.OnSelected += BackpackButtonOnSelected;
            _itemsButton.OnUnselected += BackpackButtonOnUnselected;
            _allyCommandButton.OnSelected += AllyCommandButtonOnSelected;
            _bodyPartsButton.OnSelected += BodyPartsOnSelected;
            _bodyPartsButton.OnUnselected += BodyPartsOnUnselected;

            _shootAtWillButton.OnValueChanged += ShootAtWillButtonOnValueChanged;
            _followButton.OnValueChanged += FollowButtonOnValueChanged;

            _healWindow.ApplyItem += HealSupplyWindowOnApplyItem;
        }

        /// <summary>
        /// Assumes Configure has already set _inventory, otherwise the first subscription throws.
        /// Selecting the header of the remembered page rebuilds that page.
        /// </summary>
        private void OnEnable()
        {
            _insideOnEnable = true;
            _inventory.OnWeightChanged += RefreshSlots;
            _inventory.OnBodyEquipmentSlotChanged += RefreshSlots;
            switch (_currentPage)
            {
                // With _insideOnEnable set, the backpack handler skips opening the separate
                // inventory screen on this automatic selection.
                case PageType.Backpack:
                    _itemsButton.Select();
                    break;
                case PageType.AllyCommands:
                    _allyCommandButton.Select();
                    break;
                case PageType.BodyParts:
                    _bodyPartsButton.Select();
                    break;
            }

            _insideOnEnable = false;
        }

        /// <summary>
        /// Returns wound slots to their pool, removes both inventory subscriptions and the
        /// equipment handler added in Configure, then drops all references so a hidden window holds
        /// no creature. Medkit mode is cancelled last, which also restores the normal cursor.
        /// </summary>
        private void OnDisable()
        {
            ClearWoundSlots();
            if (_inspectedCreature != null)
            {
                _inspectedCreature.Creature3dView.RefreshItemsRender(false);
                _inspectedCreature.CreatureData.Inventory.OnBodyEquipmentSlotChanged -= OnAllyItemsChanged;
            }

            if (_inventory != null)
            {
                _inventory.OnWeightChanged -= RefreshSlots;
                _inventory.OnBodyEquipmentSlotChanged -= RefreshSlots;
            }

            _inventory = null;
            _corpseStorage = null;
            _inspectedCreature = null;
            StopApplyMedkitMode();
        }

        /// <summary>
        /// Shows the backpack grid with its scrollbar when the ally inventory may be opened, and
        /// otherwise the description block with its own scrollbar; the two are never visible
        /// together.
        /// </summary>
        private void RefreshBackpackPage()
        {
            var showAllyInventory = ShouldShowAllyInventory();
            _itemGrid.gameObject.SetActive(showAllyInventory);
            _scrollbar.gameObject.SetActive(showAllyInventory);
            _descScrollBar.gameObject.SetActive(!showAllyInventory);
            _descBlock.gameObject.SetActive(!showAllyInventory);
            if (showAllyInventory)
            {
                _itemGrid.Initialize(_inventory.BackpackStore);
            }
        }

        /// <summary>
        /// True only when both the ally-inventory check and the general inventory-use check pass;
        /// the limit types they report are discarded here.
        /// </summary>
        public bool ShouldShowAllyInventory()
        {
            return PlayerInteractionSystem.CanOpenAllyInventory(_creatures, _inspectedCreature, out var _) &&
                   PlayerInteractionSystem.CanUseInventory(_creatures, out var _);
        }

        /// <summary>
        /// Inventory events can fire while the window is hidden or unbound, so the guard turns
        /// those calls into no-ops. When it proceeds it rebuilds the grid and both slot sets and
        /// re-checks the implant warning.
        /// </summary>
        public void RefreshSlots()
        {
            if (_inspectedCreature == null || !gameObject.activeSelf)
            {
                return;
            }

            _itemGrid.Initialize(_inventory.BackpackStore);
            RefreshEnemySlots();
            RefreshAllySlots();
            RefreshImplantsWarning();
        }

        /// <summary>
        /// The ally-command header is visible only for a monster that follows the player. Both
        /// toggle buttons are synced to the follow state before their captions are set.
        /// </summary>
        private void InitializeAllyTab()
        {
            if (_inspectedCreature == null || !(_inspectedCreature is Monster monster) ||
                !IsFollowerAlly(monster))
            {
                _allyCommandButton.gameObject.SetActive(false);
                return;
            }

            _allyCommandButton.gameObject.SetActive(true);
            RefreshShootButton();
            RefreshFollowButton();
            _shootAtWillButton.Initialize("ui.caption.hold_fire", "ui.caption.shoot_at_will");
            _followButton.Initialize("ui.caption.stand", "ui.caption.follow");
        }

        /// <summary>
        /// Only arms the mode; the item is applied later when a wound slot is clicked
        /// (WoundSlotOnClicked).
        /// </summary>
        private void StartApplyMedkitMode(BasePickupItem item)
        {
            UI.Cursor.MakeHeal();
            _isApplyMedkitMode = true;
            _medkitItem = item;
        }

        /// <summary>
        /// Safe to call when the mode is not active; it always cancels the heal window's selection
        /// and restores the normal cursor.
        /// </summary>
        private void StopApplyMedkitMode()
        {
            _healWindow.CancelSupplySelection();
            UI.Cursor.MakeNormal();
            _isApplyMedkitMode = false;
            _medkitItem = null;
        }

        /// <summary>
        /// _currentPage is set before the checks, so even a failed open is remembered and
        /// reselected on the next enable.
        /// </summary>
        private void AllyCommandButtonOnSelected()
        {
            _currentPage = PageType.AllyCommands;

            if (_inspectedCreature == null)
            {
                Debug.LogError("Can't open Ally Command Tab! Inspected Creature is null!");
                return;
            }

            if (!(_inspectedCreature is Monster monster))
            {
                Debug.LogError("Can't open Ally Command Tab! Inspected Creature is not a Monster!");
                return;
            }

            if (!IsFollowerAlly(monster))
            {
                Debug.LogError("Can't open Ally Command Tab! Inspected Creature is not following Player!");
                return;
            }

            RefreshShootButton();
            RefreshFollowButton();

            RefreshAllySlots();
        }

        /// <summary>
        /// Toggle goes right when the monster's FollowTarget state allows shooting, and left when
        /// it does not or when the monster has no FollowTarget state.
        /// </summary>
        private void RefreshShootButton()
        {
            var monster = _inspectedCreature as Monster;
            _shootAtWillButton.AllowToggle(true);
            if (IsShootingWhileFollowing(monster))
            {
                _shootAtWillButton.ToggleRight();
            }
            else
            {
                _shootAtWillButton.ToggleLeft();
            }
        }

        /// <summary>
        /// The cast result is dereferenced directly, so the inspected creature must be a Monster
        /// here. An immobile monster gets the toggle locked on the left so that it cannot be
        /// ordered to follow.
        /// </summary>
        private void RefreshFollowButton()
        {
            var monster = _inspectedCreature as Monster;

            if (monster.CreatureData.Immobile)
            {
                _followButton.AllowToggle(false);
                _followButton.ToggleLeft();
                return;
            }
            _followButton.AllowToggle(true);
            if (IsCurrentlyFollowing(monster))
            {
                _followButton.ToggleRight();
            }
            else
            {
                _followButton.ToggleLeft();
            }
        }

        private bool IsFollowerAlly(Creature creature)
        {
            return PlayerInteractionSystem.IsFollowerAlly(_creatures, creature);
        }


        /// <summary>
        /// A monster without a FollowTarget state counts as not shooting.
        /// </summary>
        private bool IsShootingWhileFollowing(Monster monster)
        {
            if (!monster.Behaviour.TryGetState<FollowTarget>(out var followState))
            {
                return false;
            }

            return followState.CanShoot;
        }

        /// <summary>
        /// Wait set to true means standing; so a monster counts as following only when it has
        /// FollowTarget and Wait is false.
        /// </summary>
        private bool IsCurrentlyFollowing(Monster monster)
        {
            if (!monster.Behaviour.TryGetState<FollowTarget>(out var followState))
            {
                return false;
            }

            return !followState.Wait;
        }

        /// <summary>
        /// Rebuilds the backpack page: scrollbars reset to 1.0, resist icons shown, grid or
        /// description picked, enemy slots, warning and resists refreshed.
        /// </summary>
        private void BackpackButtonOnSelected()
        {
            _currentPage = PageType.Backpack;

            _scrollbar.Value = 1.0f;
            _descScrollBar.Value = 1.0f;

            _resistsParent.gameObject.SetActive(true);
            RefreshBackpackPage();
            RefreshEnemySlots();
            TryShowBackpackWarning();
            RefreshResists(_inspectedCreature);

            // Only a real click may open the separate inventory screen. It is chained to this
            // window's group and closes on a background click, and it is skipped if the screen is
            // already showing.
            if (!_insideOnEnable)
            {
                if (ShouldShowAllyInventory() && _inspectedCreature is Monster monster)
                {
                    if (!UI.IsShowing<InventoryScreen>())
                    {
                        UI.Chain<InventoryScreen>()
                            .Show()
                            .Invoke(v => v.ConfigureAllyInventory(monster))
                            .AttachToGroup<MonsterInspectWindow>()
                            .SetBackOnBackgroundClick();
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the backpack page hides the inventory screen opened by the selection handler, if
        /// it is showing.
        /// </summary>
        private void BackpackButtonOnUnselected()
        {
            if (!UI.IsShowing<InventoryScreen>())
            {
                return;
            }

            UI.Hide<InventoryScreen>();
        }

        /// <summary>
        /// A warning appears only when the player stands next to a follower ally whose inventory
        /// cannot be opened for one of the three handled limit types; every other case hides the
        /// block. For example, a RunNoObstacles limit shows the "ui.label.norunallyheal" text with
        /// the run sprite.
        /// </summary>
        private void TryShowBackpackWarning()
        {
            if (_creatures.Player.CreatureData.Position.IsAdjacent(_inspectedCreature.CreatureData
                    .Position) && IsFollowerAlly(_inspectedCreature))
            {
                if (PlayerInteractionSystem.CanOpenAllyInventory(_creatures, _inspectedCreature, out var limitType))
                {
                    _backpackWarning.gameObject.SetActive(false);
                }
                else
                {
                    switch (limitType)
                    {
                        case LimitsTooltip.LimitType.RunNoObstacles:
                            _backpackWarning.gameObject.SetActive(true);
                            _allyBackpackWarningText.text = Localization.Get("ui.label.norunallyheal");
                            _backpackWarningIcon.sprite = _runLimitSprite;
                            break;
                        case LimitsTooltip.LimitType.MutatedToBaron:
                            _backpackWarning.gameObject.SetActive(true);
                            _allyBackpackWarningText.text = Localization.Get("ui.label.limitwhilebaron");
                            _backpackWarningIcon.sprite = _baronLimitSprite;
                            break;
                        case LimitsTooltip.LimitType.ChangedMercenary:
                            _backpackWarning.gameObject.SetActive(true);
                            _allyBackpackWarningText.text = Localization.Get("ui.label.limitwhilemercenary");
                            _backpackWarningIcon.sprite = _baronLimitSprite;
                            break;
                        default:
                            _backpackWarning.gameObject.SetActive(false);
                            break;
                    }
                }
            }
            else
            {
                _backpackWarning.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same decision as TryShowBackpackWarning, applied to the heal warning widgets on the
        /// body-parts page.
        /// </summary>
        private void TryShowHealWarning()
        {
            if (_creatures.Player.CreatureData.Position.IsAdjacent(_inspectedCreature.CreatureData
                    .Position) && IsFollowerAlly(_inspectedCreature))
            {
                if (PlayerInteractionSystem.CanOpenAllyInventory(_creatures, _inspectedCreature, out var limitType))
                {
                    _healWarning.gameObject.SetActive(false);
                }
                else
                {
                    switch (limitType)
                    {
                        case LimitsTooltip.LimitType.RunNoObstacles:
                            _healWarning.gameObject.SetActive(true);
                            _allyHealWarningText.text = Localization.Get("ui.label.norunallyheal");
                            _healWarningIcon.sprite = _runLimitSprite;
                            break;
                        case LimitsTooltip.LimitType.MutatedToBaron:
                            _healWarning.gameObject.SetActive(true);
                            _allyHealWarningText.text = Localization.Get("ui.label.limitwhilebaron");
                            _healWarningIcon.sprite = _baronLimitSprite;
                            break;
                        case LimitsTooltip.LimitType.ChangedMercenary:
                            _healWarning.gameObject.SetActive(true);
                            _allyHealWarningText.text = Localization.Get("ui.label.limitwhilemercenary");
                            _healWarningIcon.sprite = _baronLimitSprite;
                            break;
                        default:
                            _healWarning.gameObject.SetActive(false);
                            break;
                    }
                }
            }
            else
            {
                _healWarning.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The cast means this page expects a Monster. The activity text comes from the
        /// "ui.activity.&lt;StateUIName&gt;" key of the current behaviour state.
        /// </summary>
        private void BodyPartsOnSelected()
        {
            _currentPage = PageType.BodyParts;
            TryShowHealWarning();
            RefreshWoundSlots(_inspectedCreature.CreatureData.WoundSlotMap, _inspectedCreature.CreatureData);
            var monster = (Monster)_inspectedCreature;
            var localisation = Localization.Get("ui.activity." + monster.Behaviour.StateUIName);
            InitHealthAndState(
                _inspectedCreature.CreatureData.Health.Value, 
                _inspectedCreature.CreatureData.Health.MaxValue, 
                localisation,
                monster.GetActualActionPoints());
            // The heal window stays open only when all four conditions pass in order: the ally
            // inventory may be shown, inventories may be used, the creature has wound slots, and
            // at least one slot built just above has wounds to fixate. The window is filled from
            // the player's inventory, filtered to medkits with fixation.
            if (ShouldShowAllyInventory())
            {
                if (!PlayerInteractionSystem.CanUseInventory(_creatures, out var limitType))
                {
                    _healWindow.gameObject.SetActive(false);
                    return;
                }

                if (_inspectedCreature.CreatureData.WoundSlotMap.Count <= 0)
                {
                    _healWindow.gameObject.SetActive(false);
                    return;
                }

                if (_woundSlots.Any(w => w.HasWoundsToFixate))
                {
                    _healWindow.Initialize(_creatures.Player.CreatureData.Inventory, HealSupplyWindow.FilterMode.MedkitsWithFixation);
                }
                else
                {
                    _healWindow.gameObject.SetActive(false);
                }
            }
            else
            {
                _healWindow.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resists depend on worn equipment, so they are recomputed whenever an equipment slot of
        /// the inspected creature changes.
        /// </summary>
        private void OnAllyItemsChanged()
        {
            RefreshResists(_inspectedCreature);
        }

        /// <summary>
        /// Leaving the body-parts page cancels any pending medkit and closes the heal window.
        /// </summary>
        private void BodyPartsOnUnselected()
        {
            StopApplyMedkitMode();
            _healWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// The side passed by the button is ignored: the state is flipped and the button is then
        /// re-synced from it, so the button always mirrors FollowTarget.CanShoot. Nothing changes
        /// if the monster has no FollowTarget state.
        /// </summary>
        private void ShootAtWillButtonOnValueChanged(ToggleAllyStateButton.Side _)
        {
            if (!((Monster)_inspectedCreature).Behaviour.TryGetState<FollowTarget>(out var followState))
            {
                return;
            }

            followState.CanShoot = !followState.CanShoot;

            RefreshShootButton();
        }

        /// <summary>
        /// Same pattern for following: Wait is flipped and the toggle re-synced, which also
        /// re-applies the immobile lock.
        /// </summary>
        private void FollowButtonOnValueChanged(ToggleAllyStateButton.Side _)
        {
            if (!((Monster)_inspectedCreature).Behaviour.TryGetState<FollowTarget>(out var followState))
            {
                return;
            }

            followState.Wait = !followState.Wait;

            RefreshFollowButton();
        }


        /// <summary>
        /// Closing goes through UI.Back rather than Hide, letting the UI stack handle the chained
        /// inventory screen and the navigation order.
        /// </summary>
        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back();
        }

        /// <summary>
        /// Health is rendered as the coloured current value, then "/" and the maximum with " hp";
        /// health 12 of 20 gives "12/20 hp" with only 12 coloured. Action points pick a
        /// localization key by count, so 3 points reads "ui.actionpoints.pt3".
        /// </summary>
        private void InitHealthAndState(int health, int maxHealth, string activityState, int actionPoints)
        {
            _health.text = FormatHelper.WrapInColor(health.ToString(),
                               _currentHealthColor) + "/" + maxHealth + " hp";
            _activity.text = activityState;
            _actionPoints.text = Localization.Get(string.Format("ui.actionpoints.pt{0}", actionPoints));
            Localization.ActualizeFontAndSize(_health, TextContext.None);
            Localization.ActualizeFontAndSize(_activity, TextContext.None);
            Localization.ActualizeFontAndSize(_actionPoints, TextContext.None);
        }

        /// <summary>
        /// A right mouse press cancels medkit mode on any frame the window is active, whether or
        /// not the mode is armed.
        /// </summary>
        private void Update()
        {
            if (!Input.GetMouseButtonDown(1))
            {
                return;
            }

            StopApplyMedkitMode();
        }

        private void RefreshAllySlots()
        {
            RefreshSlots(_allyPrimarySlot, _allySecondarySlot, _allyBackpackSlot, _allyVestSlot, _allyArmorSlot,
                _allyHelmetSlot, _allyLeggingsSlot, _allyBootsSlot);
        }

        private void RefreshEnemySlots()
        {
            RefreshSlots(_primarySlot, _secondarySlot, _backpackSlot, _vestSlot, _armorSlot, _helmetSlot, _leggingsSlot,
                _bootsSlot);
        }

        /// <summary>
        /// A slot is visible only when the inventory slot's width is greater than zero. Armor,
        /// helmet, leggings, boots, backpack and vest are bound to their first item directly, while
        /// the weapon slots fall back to InitializeEmpty when empty and otherwise bind to the
        /// item's own storage.
        /// </summary>
        private void RefreshSlots(ItemSlot primarySlot, ItemSlot secondarySlot, ItemSlot backpackSlot,
            ItemSlot vestSlot, ItemSlot armorSlot, ItemSlot helmetSlot, ItemSlot leggingsSlot, ItemSlot bootsSlot)
        {
            armorSlot.gameObject.SetActive(_inventory.ArmorSlot.Width > 0);
            helmetSlot.gameObject.SetActive(_inventory.HelmetSlot.Width > 0);
            leggingsSlot.gameObject.SetActive(_inventory.LeggingsSlot.Width > 0);
            bootsSlot.gameObject.SetActive(_inventory.BootsSlot.Width > 0);
            backpackSlot.gameObject.SetActive(_inventory.BackpackSlot.Width > 0);
            vestSlot.gameObject.SetActive(_inventory.VestSlot.Width > 0);
            primarySlot.gameObject.SetActive(_inventory.PrimarySlot.Width > 0);
            secondarySlot.gameObject.SetActive(_inventory.SecondarySlot.Width > 0);
            armorSlot.Initialize(_inventory.ArmorSlot.First, _inventory.ArmorSlot, ItemSlot.DisplayMode.Item);
            helmetSlot.Initialize(_inventory.HelmetSlot.First, _inventory.HelmetSlot, ItemSlot.DisplayMode.Item);
            leggingsSlot.Initialize(_inventory.LeggingsSlot.First, _inventory.LeggingsSlot, ItemSlot.DisplayMode.Item);
            bootsSlot.Initialize(_inventory.BootsSlot.First, _inventory.BootsSlot, ItemSlot.DisplayMode.Item);
            backpackSlot.Initialize(_inventory.BackpackSlot.First, _inventory.BackpackSlot, ItemSlot.DisplayMode.Item);
            vestSlot.Initialize(_inventory.VestSlot.First, _inventory.VestSlot, ItemSlot.DisplayMode.Item);
            BasePickupItem first = _inventory.PrimarySlot.First;
            BasePickupItem first2 = _inventory.SecondarySlot.First;
            if (first == null)
            {
                primarySlot.InitializeEmpty(_inventory.PrimarySlot);
            }
            else
            {
                primarySlot.Initialize(first, first.Storage, ItemSlot.DisplayMode.Item);
            }

            if (first2 == null)
            {
                secondarySlot.InitializeEmpty(_inventory.SecondarySlot);
            }
            else
            {
                secondarySlot.Initialize(first2, first2.Storage, ItemSlot.DisplayMode.Item);
            }

            // With no primary weapon but an item in the bare-hands slot, the primary widget shows
            // that item as implicit and is re-bound to the primary slot's storage, overriding the
            // empty state set above.
            if (first == null && _inventory.BareHandsSlot.First != null)
            {
                primarySlot.Initialize(_inventory.BareHandsSlot.First, _inventory.PrimarySlot,
                    ItemSlot.DisplayMode.ImplicitItem);
            }
        }

        /// <summary>
        /// Rebuilds one pooled widget per wound-slot key in the map, positioned from its
        /// descriptor. For each slot the creature's effects are scanned for wounds and implicit
        /// augment effects whose slot id matches, and those lists are passed to the widget. Old
        /// widgets are cleared first so that repeated calls do not stack.
        /// </summary>
        private void RefreshWoundSlots(Dictionary<string, ImplantSocketData> woundSlots, CreatureData creatureData)
        {
            ClearWoundSlots();
            EffectsController effectsController = creatureData.EffectsController;
            foreach (KeyValuePair<string, ImplantSocketData> classData in woundSlots)
            {
                // The record is looked up with the map's string key; Id is what the effects match
                // against.
                var woundSlotRecord = Data.WoundSlots.GetRecord(classData.Key, true);
                var woundSlotDescriptor = (WoundSlotDescriptor)woundSlotRecord.ContentDescriptor;
                var component = _woundSlotsPool.Take().GetComponent<CustomWoundSlot>();
                component.transform.SetParent(_woundSlotsParent, false);
                ((RectTransform)component.transform)!.localPosition = woundSlotDescriptor.SlotPosition;
                // Both buffers are emptied before each slot so that one slot's effects never carry
                // into the next.
                _woundsCache.Clear();
                _implicitCache.Clear();
                foreach (var baseEffect in effectsController)
                {
                    if (baseEffect is BodyPartWound bodyPartWound && bodyPartWound.WoundSlotId == woundSlotRecord.Id)
                    {
                        _woundsCache.Add(bodyPartWound);
                    }
                    if (baseEffect is ImplicitAugEffect implicitAugEffect &&
                        implicitAugEffect.WoundSlotId == woundSlotRecord.Id)
                    {
                        _implicitCache.Add(implicitAugEffect);
                    }
                }
                
                component.Initialize(woundSlotRecord.Id, woundSlotDescriptor, _woundsCache, _implicitCache, creatureData, this);
                component.ConfigureAugment(creatureData);
                // Each handler added here is removed in ClearWoundSlots before the widget returns
                // to the pool.
                component.OnClicked += WoundSlotOnClicked;
                _woundsCache.Clear();
                _woundSlots.Add(component);
            }
        }

        /// <summary>
        /// Returns the old icons to the pool, recomputes the resist sheet from the creature's
        /// inventory, then creates one icon per damage key.
        /// </summary>
        private void RefreshResists(Creature creature)
        {
            if (creature == null)
            {
                return;
            }
            foreach (ResistIcon resistIcon in _resistIcons)
            {
                _resistIconsPool.Put(resistIcon.gameObject);
            }

            _resistIcons.Clear();
            var resistSheet = creature.CreatureData.ResistSheet;
            _resistList.Clear();
            resistSheet.RefreshResists(creature.CreatureData.Inventory);
            // Resist values read after the sheet is recomputed from the inventory. Each icon is
            // then given this list next to the recomputed keys.
            foreach (KeyValuePair<string, float> keyValuePair in resistSheet.CurrentResists)
            {
                _resistList.Add(new DmgResist
                {
                    damage = keyValuePair.Key,
                    resistPercent = creature.CreatureData.GetResist(keyValuePair.Key)
                });
            }

            foreach (KeyValuePair<string, float> keyValuePair in resistSheet.CurrentResists)
            {
                ResistIcon component = _resistIconsPool.Take().GetComponent<ResistIcon>();
                component.transform.SetParent(_resistsParent, false);
                component.Initialize(keyValuePair.Key, _resistList, creature.CreatureData.Immunity);
                _resistIcons.Add(component);
            }
        }

        /// <summary>
        /// Handlers are removed before pooling so that a reused widget does not call
        /// WoundSlotOnClicked twice.
        /// </summary>
        private void ClearWoundSlots()
        {
            foreach (CustomWoundSlot woundSlot in _woundSlots)
            {
                woundSlot.Clear();
                woundSlot.OnClicked -= WoundSlotOnClicked;
                _woundSlotsPool.Put(woundSlot.gameObject);
            }

            _woundSlots.Clear();
        }

        /// <summary>
        /// Returns false, with nothing changed, if the slot has no wounds to fixate or the
        /// medicine's nature types do not include the slot's nature. On success every unfixated
        /// wound in the slot is fixated, and each fixated wound of that slot then gets the heal
        /// chance and resolution turns.
        /// </summary>
        private bool ProcessFixateMedkitMode(CustomWoundSlot slot)
        {
            if (!slot.HasWoundsToFixate)
            {
                return false;
            }

            var fixationMedicineRecord = _medkitItem.Record<FixationMedicineRecord>();
            var fixationMedicineDescriptor = _medkitItem.View<FixationMedicineDescriptor>();
            if (fixationMedicineRecord == null || !fixationMedicineRecord.NatureTypes.Contains(slot.WoundSlotNature))
            {
                return false;
            }
            foreach (var bodyPartWound in slot.BodyPartWounds)
            {
                if (!bodyPartWound.IsFixated)
                {
                    bodyPartWound.Fixate();
                }
            }
            // The scan covers every fixated wound of the slot, including ones fixated earlier, so
            // each of them gets this medicine's coefficients.
            foreach (var baseEffect in _inspectedCreature.CreatureData.EffectsController)
            {
                if (baseEffect is BodyPartWound bodyPartWound && 
                    bodyPartWound.WoundSlotId == slot.WoundSlotId && 
                    bodyPartWound.IsFixated)
                {
                    var healChance = 0f;
                    // An "all" entry takes precedence over a per-damage-type entry, and with
                    // neither the base is 0. The player's fixate bonus is then added: with {"all":
                    // 0.3} and a bonus of 0.1 the chance is 0.4, whatever the wound's type.
                    if (fixationMedicineRecord.HealWoundChances.TryGetValue("all", out var chance))
                    {
                        healChance = chance;
                    }
                    else if (fixationMedicineRecord.HealWoundChances.TryGetValue(bodyPartWound.DmgType, out var resistChance))
                    {
                        healChance = resistChance;
                    }
                    healChance += _creatures.Player.CreatureData.GetWoundFixateBonus();
                    bodyPartWound.ApplyCoefs(healChance, fixationMedicineRecord.FixResolutionTurns);
                }
            }
            // Plays the medicine's own use sound when its descriptor has one, and the generic
            // medkit sound otherwise.
            if (fixationMedicineDescriptor != null && fixationMedicineDescriptor.UseSound != null)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(fixationMedicineDescriptor.UseSound);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance.UseMedkit);
            }
            _creatures.Player.RaisePerkAction(PerkLevelUpActionType.OnAllyHeal);
            _creatures.Player.RaisePerkAction(PerkLevelUpActionType.OnWoundFixate);
            // Side effects read _medkitItem's record, so they are applied before the item is
            // consumed.
            ProcessMedkitSideEffects();
            
            ItemInteractionSystem.ConsumeItem(_medkitItem);
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            return true;
        }

        /// <summary>
        /// Applies the medicine's extra effects to the inspected creature. Regeneration is added
        /// only when HealthValue is positive and the creature has no WoundEffectConsumeRegen
        /// effect. A non-zero qmorphos value is added with its sign. The sign of a non-zero pain
        /// value picks the effect: PainValue -2 adds a PainBlockerEffect(-2, turns), and +2 adds a
        /// PainAmplifierEffect.
        /// </summary>
        private void ProcessMedkitSideEffects()
        {
            var fixationMedicineRecord = _medkitItem.Record<FixationMedicineRecord>();
            if(!_inspectedCreature.CreatureData.EffectsController.HasAnyEffect<WoundEffectConsumeRegen>() && fixationMedicineRecord.HealthValue > 0)
            {
                var healthRegenEffect = new HealthRegenEffect(fixationMedicineRecord.HealthValue, fixationMedicineRecord.FixResolutionTurns);
                _inspectedCreature.CreatureData.EffectsController.Add(healthRegenEffect);
            }

            if (fixationMedicineRecord.QmorphosValue != 0)
            {
                var qnorph = fixationMedicineRecord.QmorphosValue;
                _qmorphosController.QmorphosValue += qnorph;
            }

            if (fixationMedicineRecord.PainValue != 0)
            {
                if (fixationMedicineRecord.PainValue < 0)
                {
                    _inspectedCreature.CreatureData.EffectsController.Add(new PainBlockerEffect(
                        fixationMedicineRecord.PainValue, fixationMedicineRecord.FixResolutionTurns), true); 
                }
                else
                {
                    _inspectedCreature.CreatureData.EffectsController.Add(new PainAmplifierEffect(
                        fixationMedicineRecord.PainValue, fixationMedicineRecord.FixResolutionTurns), true); 
                }
                
            }
        }

        /// <summary>
        /// Selecting a supply does nothing unless the player's turn can be processed. Otherwise it
        /// arms medkit mode and moves navigation to the first slot with wounds to fixate, if there
        /// is one.
        /// </summary>
        private void HealSupplyWindowOnApplyItem(BasePickupItem item)
        {
            var canProcessPlayerTurn =
                TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures);
            if (!canProcessPlayerTurn)
            {
                return;
            }

            StartApplyMedkitMode(item);
            var firstInjurySlot = _woundSlots.FirstOrDefault(f => f.HasWoundsToFixate);
            if (firstInjurySlot != null)
            {
                UI.Navigation.Select(firstInjurySlot);
            }
        }

        /// <summary>
        /// Clicks are ignored outside medkit mode. A failed fixation plays the empty-attack sound
        /// and leaves the mode armed so another slot can be tried.
        /// </summary>
        private void WoundSlotOnClicked(CustomWoundSlot slot)
        {
            if (!_isApplyMedkitMode)
            {
                return;
            }

            if (!ProcessFixateMedkitMode(slot))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            }
            else
            {
                // On success the HUD vest and health are refreshed, the mode ends, and the heal
                // window stays open only if some slot still has wounds to fixate.
                UI.Get<DungeonHudScreen>().RefreshVest();
                UI.Get<DungeonHudScreen>().RefreshHealth();
                StopApplyMedkitMode();
                if (_woundSlots.Any(w => w.HasWoundsToFixate))
                {
                    _healWindow.Initialize(_creatures.Player.CreatureData.Inventory,
                        HealSupplyWindow.FilterMode.MedkitsWithFixation);
                }
                else
                {
                    _healWindow.gameObject.SetActive(false);
                }
                // Toggling the tooltip off and on redraws it with the new wound state before the
                // slots are rebuilt.
                slot.SetTooltip(false);
                slot.SetTooltip(true);
                SingletonMonoBehaviour<TooltipFactory>.Instance.MakeTooltipFinalFade();
                RefreshWoundSlots(_inspectedCreature.CreatureData.WoundSlotMap, _inspectedCreature.CreatureData);
                RefreshImplantsWarning();
                // A successful fixation costs the player's turn, so the turn ends after every
                // widget has been updated.
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// The warning is shown when at least one implant or augment is installed on the inspected
        /// creature.
        /// </summary>
        private void RefreshImplantsWarning()
        {
            var hasImplantsOrAugs = 
                AugmentationSystem.GetInstalledImplantCount(_inspectedCreature.CreatureData) > 0
                || AugmentationSystem.GetInstalledAugmentCount(_inspectedCreature.CreatureData) > 0;
            
            _implantsWarning.gameObject.SetActive(hasImplantsOrAugs);
        }
    }
}
