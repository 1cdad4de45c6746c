/*
 * The in-dungeon HUD. It shows the player's weapon, ammo, health, pain, starvation, Qmorphos state
 * and ultimate perk, opens the other dungeon screens from buttons and hotkeys, and keeps pooled
 * health bars and flying damage numbers over creatures. The public Refresh methods rebuild panels
 * from the current player data, and OnEnable runs RefreshAllHud once. Process and
 * ProcessScreensHotkeyMap read input and set interruptProcessing when they consume it. Update
 * moves the player arrow, gates path highlighting and the compacted combat log, and returns
 * finished hints to their pools. Awake's settings subscription is removed in OnDestroy, and the
 * input-mode subscription is paired between OnEnable and OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false, IsDefault = true)]
    public class DungeonHudScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private GameObject _upperLeftBlock;
        [SerializeField] private GameObject _lowerLeftBlock;
        [SerializeField] private GameObject _upperRightBlock;
        [SerializeField] private GameObject _lowerRightBlock;
        [SerializeField] private HudCurrentWeaponPanel _currentWeaponPanel;
        [SerializeField] private WeaponHudWarningBlock _weaponWarningBlock;
        [SerializeField] private AmmoInHudPanel _ammoPanel;
        [SerializeField] private PainThresholdPanel _painThresholdPanel;
        [SerializeField] private ReloadInHudPanel _reloadPanel;
        [SerializeField] private PlayerHealthBar _healthBar;
        [SerializeField] private PerkSlot _activePerkSlot;
        [SerializeField] private BloodMaskHud _bloodMask;
        [SerializeField] private StarvationBar _starvationBar;
        [SerializeField] private CommonButton _inventoryButton;
        [SerializeField] private CommonButton _healthButton;
        [SerializeField] private CommonButton _skullButton;
        [SerializeField] private CommonButton _mapButton;
        [SerializeField] private CommonButton _implantsButton;
        [SerializeField] private CommonButton _objectivesButton;
        [SerializeField] private CommonButton _mercenaryButton;
        [SerializeField] private QMorphosStatePanel _qmorphosStatePanel;
        [SerializeField] private UiFrameAnimator _objectivesAnimator;
        [SerializeField] private HudPlayerPositionArrow _playerPositionArrow;
        [SerializeField] private Pool _highlightHintsPool;
        [SerializeField] private Pool _creatureHealthBarHintsPool;
        [SerializeField] private Pool _flyingDamageHintsPool;
        [SerializeField][SubInject] private MoveStatePanel _moveStatePanel;
        [SerializeField][SubInject] private UltimateSlotCmdListener _ultimateSlotCmdListener;
        [SerializeField][SubInject] private EffectsView _effects;
        [SerializeField][SubInject] private VestPanel _vestPanel;
        [SerializeField][SubInject] private PathHighlighter _pathHighlighter;
        [SerializeField][SubInject] private CombatLogView _compactedCombatLogView; 
        [Inject(false)] private readonly Missions _missions;
        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly GameCamera _gameCam;
        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly QmorphosController _qmorphosController;
        [Inject(false)] private readonly LocationMetadata _locationMetadata;
        [Inject(false)] private readonly PlayerCommandQueue _playerCommandQueue;
        [Inject(false)] private readonly Difficulty _difficulty;
        [Inject(false)] private readonly CombatLog _combatLog;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        
        /// <summary>
        /// Holds at most one bar per creature, because TrackMonsterBar skips creatures already
        /// here. Update removes bars that are dead, and OnMobHudHealthChanged empties the list.
        /// </summary>
        private readonly List<CreatureHealthBarHint> _creatureHealthBars = new List<CreatureHealthBarHint>();
        /// <summary>
        /// Flying damage hints still on screen. Update returns each one to the pool once it reports
        /// Finished.
        /// </summary>
        private readonly List<FlyingDamageHint> _flyingDamage = new List<FlyingDamageHint>();
        
        public VestPanel VestPanel => _vestPanel;
        public EffectsView Effects => _effects;
        /// <summary>
        /// Update combines this flag with its UI and pointer checks. When it is false, the path
        /// highlighter stays off no matter what the other checks say.
        /// </summary>
        public bool HighlightPath { get; set; } = true;
        public BloodMaskHud BloodMask => _bloodMask;
        public Pool HighlightHintsPool => _highlightHintsPool;
        /// <summary>
        /// Zoom is blocked only while the combat log is expanded and the pointer is over it.
        /// </summary>
        public bool AllowCameraZoom => _compactedCombatLogView.IsCompactedMode || !_compactedCombatLogView.IsPointerOver;
        public GameObject UpperLeftBlock => _upperLeftBlock;
        public GameObject LowerLeftBlock => _lowerLeftBlock;
        public GameObject UpperRightBlock => _upperRightBlock;
        public GameObject LowerRightBlock => _lowerRightBlock;
        /// <summary>
        /// These highlighter properties call GetComponent on every access instead of caching the
        /// result.
        /// </summary>
        public ButtonHighlighter InventoryHighlight =>
            _inventoryButton.gameObject.GetComponent<ButtonHighlighter>();

        public ButtonHighlighter HealthHighlight =>
            _healthButton.gameObject.GetComponent<ButtonHighlighter>();

        public ButtonHighlighter ObjectivesHighlight =>
            _objectivesButton.gameObject.GetComponent<ButtonHighlighter>();

        public ButtonHighlighter ReloadHighlight =>
            _reloadPanel.gameObject.GetComponent<ButtonHighlighter>();

        /// <summary>
        /// The menu key is checked before help, and both open their screen, set interruptProcessing
        /// and return. The tooltip handling after them never sets the flag.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            var input = InputController.Instance;
            if (input.IsKeyDown("Menu", "UI"))
            {
                UI.Chain<EscScreen>().HideAll().Show(true);
                interruptProcessing = true;
                return;
            }

            if (input.IsKeyDown("Help"))
            {
                UI.Chain<HelpScreen>().HideAll().Show(true).Fallback<DungeonHudScreen>();
                interruptProcessing = true;
                return;
            }

            // While the tooltip key is held, the extended tooltip is built on each call. Because
            // IsKey is tested first, the IsKeyUp branch that restores the normal tooltip is
            // reached only when the key is no longer held.
            if (TooltipFactory.Instance.IsTooltipWithAdditHintActive)
            {
                if (input.IsKey("UI_TooltipMore", "UI"))
                {
                    TooltipFactory.Instance.BuildItemAdditionalTooltip();
                }
                else if (input.IsKeyUp("UI_TooltipMore", "UI"))
                {
                    TooltipFactory.Instance.RestoreItemTooltip();
                }
            }
        }

        /// <summary>
        /// Shows nothing when the location has no custom id. A station visit uses the station name
        /// key. Otherwise the caption comes from the mission for this raid, and no caption is shown
        /// when no mission is found.
        /// </summary>
        public void ShowEntryLocationCaption(float delay)
        {
            if (string.IsNullOrEmpty(_locationMetadata.LocationCustomId)) return;
            if (_raidMetadata.StationVisit)
            {
                UI.Staff.LocationNotification.ConfigureCaption(Localization.Get($"station.{_raidMetadata.StationId}.name"));
                UI.Staff.LocationNotification.Show(delay);
            }
            else
            {
                var mission = _missions.Get(_raidMetadata);
                if (mission != null)
                {
                    string key;
                    if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                    {
                        // The "stage" prefix is removed and the rest parsed. For example,
                        // "stage13" gives 13, which is above 10 and becomes 13 % 10 = 3, so the
                        // key ends in stage3. "stage7" and "stage10" are left as they are.
                        int value = ParseHelper.ParseInt(_locationMetadata.LocationCustomId.Replace("stage", string.Empty));
                        if (value > 10)
                        {
                            value %= 10;
                        }
                        key = $"mission.{mission.StagesNameId}.stage{value}.name";
                    }
                    else
                    {
                        key = $"mission.{mission.StagesNameId}.{_locationMetadata.LocationCustomId}.name";
                    }
                    UI.Staff.LocationNotification.ConfigureCaption(Localization.Get(key));
                    UI.Staff.LocationNotification.Show(delay);
                }
            }
        }

        public void PlayCommunicationsAnimation()
        {
            _objectivesAnimator.Play();
        }

        public void ToggleLog()
        {
            CompactedCombatLogViewOnClicked();
        }

        public void StopCommunicationsAnimation()
        {
            // Only when the animation is playing, the button's normal background sprite is put
            // back and then the animator is stopped.
            if (_objectivesAnimator.IsPlaying)
            {
                _objectivesButton.background.sprite = _objectivesButton.normalBgSprite;
                _objectivesAnimator.Stop();
            }
        }

        public void PlayRunNotification()
        {
            _moveStatePanel.PlayRunNotification();
        }

        /// <summary>
        /// Finds a creature's bar by linear search using reference equality. When there is none, it
        /// returns false and sets the out value to null.
        /// </summary>
        public bool TryGetMonsterBar(Creature creature, out CreatureHealthBarHint monsterBar)
        {
            foreach (var bar in _creatureHealthBars)
            {
                if (bar.Creature == creature)
                {
                    monsterBar = bar;
                    return true;
                }
            }

            monsterBar = null;
            return false;
        }

        /// <summary>
        /// Does nothing when flying text is turned off in settings. If any live hint's CanMerge
        /// returns true for this hit, no new hint is taken from the pool.
        /// </summary>
        public void AddFlyingDamage(Creature creature, int damage, bool isCrit = false, string wound = "")
        {
            if (!SingletonMonoBehaviour<GameSettings>.Instance.MobHudFlyingText)
            {
                return;
            }
            
            foreach (var pair in _flyingDamage)
            {
                if (pair.CanMerge(creature, damage, isCrit, wound))
                {
                    return;
                }
            }
            var textGo = _flyingDamageHintsPool.Take();
            var text = textGo.GetComponent<FlyingDamageHint>();
            text.Initialize(_mapRenderer, creature, damage, isCrit, wound);
            _flyingDamage.Add(text);
        }

        /// <summary>
        /// Does nothing when the health-bar setting is Off or when the creature already has a bar.
        /// Otherwise it takes a bar from the pool and adds it to the tracked list.
        /// </summary>
        public void TrackMonsterBar(Creature creature)
        {
            if (SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth == CreatureHealthBarHint.GameSetting.Off)
            {
                return;
            }
            
            foreach (var monsterInUi in _creatureHealthBars)
            {
                if (monsterInUi.Creature == creature) return;
            }
            var creatureHealthBarGo = _creatureHealthBarHintsPool.Take();
            var creatureHealthBar = creatureHealthBarGo.GetComponent<CreatureHealthBarHint>();
            creatureHealthBar.Initialize(_mapRenderer, _creatures, creature);
            _creatureHealthBars.Add(creatureHealthBar);
        }

        /// <summary>
        /// The refreshOnEnable flag is passed only to the effects view. The other panels always do
        /// a full refresh.
        /// </summary>
        public void RefreshAllHud(bool refreshOnEnable = true)
        {            
            _effects.Refresh(_creatures.Player.CreatureData.EffectsController, refreshOnEnable);
            RefreshWeapon();
            RefreshHealth();
            RefreshVest();
            RefreshQmorphos();
            RefreshStarvation();
            RefreshUltimatePerk();
        }

        /// <summary>
        /// When the key is pressed, interrupt is set to true either way. If screen T is already
        /// showing, the UI goes back to default and false is returned, so the key closes the
        /// screen. Otherwise the UI goes back to default and true is returned, so the caller opens
        /// T. If the key is not pressed, the method returns false and leaves interrupt unchanged.
        /// </summary>
        private bool ProcessScreenHotkey<T>(string keyId, ref bool interrupt)
            where T : MonoBehaviour
        {
            if (InputController.Instance.IsKeyDown(keyId))
            {
                interrupt = true;
                if (UI.IsShowing<T>())
                {
                    UI.BackToDefault();
                }
                else
                {
                    UI.BackToDefault();
                    return true;
                }
            }
            return false;
        }

        public void RefreshWeapon()
        {
            var player = _creatures.Player;
            var weaponInInventory = player.CreatureData.Inventory.CurrentWeapon;
            // Slot switching is offered when any one of the primary, secondary or servo arm slots
            // holds an item.
            bool canChangeSlots = (!player.CreatureData.Inventory.PrimarySlot.Empty) || 
                                  (!player.CreatureData.Inventory.SecondarySlot.Empty) ||
                                  (!player.CreatureData.Inventory.ServoArmSlot.Empty);

            // With no current weapon, the weapon and ammo panels get null, the reload panel is
            // hidden and no warning is shown.
            if (weaponInInventory == null)
            {
                _currentWeaponPanel.Initialize(_creatures.Player, _playerCommandQueue, null, canChangeSlots);
                _ammoPanel.Initialize(_creatures, null, false, null, out var _);
                _reloadPanel.gameObject.SetActive(false);
                _weaponWarningBlock.Initialize(null);
            }
            else
            {
                var weaponComponent = weaponInInventory.Comp<WeaponComponent>();
                var breakabilityComponent = weaponInInventory.Comp<BreakableItemComponent>();
                bool isHeavyWeapon = false;
                // Only whether the trait exists matters, since its value is thrown away. The
                // heavy-weapon flag is then true only if the player also has a HeavyWeaponEffect.
                if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BHeavyWeapon", out _))
                {
                    isHeavyWeapon = player.CreatureData.EffectsController.HasAnyEffect<HeavyWeaponEffect>();
                }
                
                _currentWeaponPanel.Initialize(_creatures.Player, _playerCommandQueue, weaponInInventory, canChangeSlots, isHeavyWeapon);
                // ammoCountInInventory is the spare ammo reported by the ammo panel, and the
                // warning choice below depends on it.
                _ammoPanel.Initialize(_creatures, weaponInInventory, breakabilityComponent.IsBroken, player.CreatureData.Inventory,out var ammoCountInInventory);

                // The reload panel is shown only for weapons that need ammo and have a current
                // ammo type that is not implicit ammo.
                if (weaponComponent.RequireAmmo && weaponComponent.CurrentAmmoType != null &&
                    weaponComponent.CurrentAmmoType.IsImplictedAmmo == false)
                {
                    _reloadPanel.gameObject.SetActive(true);
                    _reloadPanel.Initialize(_playerCommandQueue, weaponComponent.CurrentAmmo, breakabilityComponent.IsBroken);

                    // Если патронов в магазине и в инвертаре нет, я не делаю предупреждение об перезарядке
                    if (ammoCountInInventory == 0 && !weaponInInventory.Locked)
                    {
                        _weaponWarningBlock.Initialize("ui.hud.caption.outofammo");
                    }
                    else if (ammoCountInInventory > 0 && weaponComponent.CurrentAmmo == 0)
                    {
                        _weaponWarningBlock.Initialize("ui.hud.caption.needreload");
                    }
                    else
                    {
                        _weaponWarningBlock.Initialize(null);
                    }
                }
                else
                {
                    _reloadPanel.gameObject.SetActive(false);
                    _weaponWarningBlock.Initialize(null);
                }
                
                // This runs last, so the damaged warning replaces any ammo warning set above.
                if (breakabilityComponent.IsBroken)
                {
                    _weaponWarningBlock.Initialize("ui.hud.caption.weapondamaged");
                }
            }
            // Keeps an open inventory screen in step with the HUD's weapon state.
            if (UI.IsShowing<InventoryScreen>())
            {
                UI.Get<InventoryScreen>().RefreshWeapon();
            }
        }

        public void RefreshHealth()
        {
            // The same health data drives both the health bar and the blood mask.
            _healthBar.Refresh(_creatures.Player.CreatureData.Health);
            _bloodMask.Initialize(_creatures.Player.CreatureData.Health);
            _painThresholdPanel.Initialize(_creatures.Player.CreatureData.PainThreshold);
        }

        public void RefreshVest()
        {
            _vestPanel.Refresh();
        }

        public void MakeFadeUltimatePerk(bool val)
        {
            // Turns the fader on or off. The fader is searched for among the children, inactive
            // ones included.
            _activePerkSlot.GetComponentInChildren<UseItemIconFader>(true).enabled = val;
        }

        public void RefreshPain()
        {
            var player = _creatures.Player;
            _painThresholdPanel.Initialize(player.CreatureData.PainThreshold);    
        }

        public void RefreshUltimatePerk()
        {
            var player = _creatures.Player;
            // The slot is shown only when the mercenary has an ultimate. The cooldown is the
            // Duration of the first UltimateCooldown effect, or 0 when there is none.
            if (player.Mercenary.CreatureData.HasUltimate)
            {
                Perk ultimatePerk = player.Mercenary.CreatureData.UltimatePerk;
                int ultimateCooldownDuration = player.CreatureData.EffectsController.First<UltimateCooldown>()?.Duration ?? 0;
                _activePerkSlot.Initialize(player.Mercenary, ultimatePerk,
                    Data.Perks.GetRecord(ultimatePerk.PerkId, ignoreLog: false),
                    ultimateCooldownDuration);
                _activePerkSlot.gameObject.SetActive(true);
            }
            else
            {
                _activePerkSlot.gameObject.SetActive(false);
            }
        }

        public void RefreshStarvation()
        {
            _starvationBar.Initialize(_creatures.Player.CreatureData.Starvation);
        }

        public void RefreshQmorphos()
        {
            // Does nothing when no Qmorphos controller was injected. During a station visit, the
            // panel shows its safe-zone state instead of the value.
            if (_qmorphosController == null) return;
            if (_raidMetadata.StationVisit)
            {
                _qmorphosStatePanel.InitializeSafeZone();
                return;
            }
            
            _qmorphosStatePanel.Initialize(
                _qmorphosController.QmorphosValue,
                _qmorphosController.Now, 
                _difficulty);
        }

        /// <summary>
        /// Hotkeys are tried in a fixed order. Once one of them sets interruptProcessing, every
        /// later check is skipped, so only one hotkey is handled per call. Handlers are called with
        /// a null button and a click count of 1, as if clicked once.
        /// </summary>
        public void ProcessScreensHotkeyMap(ref bool interruptProcessing)
        {
            if (ProcessScreenHotkey<InventoryScreen>("Inventory", ref interruptProcessing))
            {
                InventoryButtonOnClick(null, 1);
                return;
            }

            if (!interruptProcessing && ProcessScreenHotkey<HealthScreen>("Health", ref interruptProcessing))
            {
                ToggleHealthMonitor();
                return;
            }

            if (!interruptProcessing && ProcessScreenHotkey<SkullProjectScreen>("Skull", ref interruptProcessing))
            {
                SkullButtonOnClick(null, 1);
                return;
            }

            if (!interruptProcessing && ProcessScreenHotkey<MercenaryClassScreen>("Mercenary", ref interruptProcessing))
            {
                ToggleMercClass();
                return;
            }

            if (!interruptProcessing && ProcessScreenHotkey<MinimapScreen>("Map", ref interruptProcessing))
            {
                MapButtonOnClick(null, 1);
                return;
            }
            if (!interruptProcessing && ProcessScreenHotkey<ManageRaidScreen>("Objectives", ref interruptProcessing))
            {
                ObjectivesButtonOnClick(null, 1);
                return;
            }
            if (!interruptProcessing && ProcessScreenHotkey<ActiveImplantsWindow>("Implants", ref interruptProcessing))
            {
                ImplantsButtonOnClick(null, 1);
                return;
            }
            if (!interruptProcessing && ProcessScreenHotkey<CombatLogView>("CombatLog", ref interruptProcessing))
            {
                CompactedCombatLogViewOnClicked();
            }
        }

        public void ToggleHealthMonitor()
        {
            // A mutated player gets the limits tooltip instead of the screen. Otherwise every
            // screen except the HUD is hidden, the health screen is shown, and clicking the
            // background goes back.
            if (_creatures.Player.MutatedQuasimorph)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.MutatedToBaron);
                return;
            }
            UI.Chain<HealthScreen>().HideAll(typeof(DungeonHudScreen)).Show(true).SetBackOnBackgroundClick();
        }

        public void ToggleMercClass()
        {
            // The mutation check comes before the changed-mercenary check, and either one blocks
            // the screen. Unlike the health screen, other screens are not hidden first.
            if (_creatures.Player.MutatedQuasimorph)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.MutatedToBaron);
                return;
            }
            else if (_creatures.Player.ChangedMercenary)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.ChangedMercenary);
                return;
            }
            UI.Chain<MercenaryClassScreen>().Show(true).SetBackOnBackgroundClick();
        }

        private void Awake()
        {
            // This subscription is removed in OnDestroy, not OnDisable, so the HUD still reacts to
            // the setting while it is disabled.
            SingletonMonoBehaviour<GameSettings>.Instance.OnMobHudHealthChanged += OnMobHudHealthChanged;
            _inventoryButton.OnClick += InventoryButtonOnClick;
            _healthButton.OnClick += HeroProfileButtonOnClick;
            _skullButton.OnClick += SkullButtonOnClick;
            _mapButton.OnClick += MapButtonOnClick;
            _objectivesButton.OnClick += ObjectivesButtonOnClick;
            _implantsButton.OnClick += ImplantsButtonOnClick;
            _mercenaryButton.OnClick += MercenaryButtonOnClick;
            // A click on the compacted log goes to CompactedCombatLogViewOnClicked, the same
            // handler ToggleLog and the CombatLog hotkey use.
            _compactedCombatLogView.Configure(false, false, CompactedCombatLogViewOnClicked);
        }

        private void OnEnable()
        {
            RefreshAllHud(refreshOnEnable: false);
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += InputModeChanged;
            // Called at once with the current mode, so the collapse rule applies even if the mode
            // never changes while the HUD is enabled.
            InputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }

        private void OnDisable()
        {
            // The unsubscribe is skipped when the input singleton is already null.
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= InputModeChanged;
            }
        }

        private void OnDestroy()
        {
            SingletonMonoBehaviour<GameSettings>.Instance.OnMobHudHealthChanged -= OnMobHudHealthChanged;
        }

        private void Update()
        {
            if (_creatures != null && _gameCam != null)
            {
                _playerPositionArrow.UpdatePos(_creatures, _gameCam);
            }
            
            // Path highlighting is allowed only when UI.IsAnyShowing, given the HUD's type,
            // returns false. On top of that, the pointer must not be over a UI element, a check
            // that applies only in keyboard-and-mouse mode.
            var allowHighlightPath = !UI.IsAnyShowing(typeof(DungeonHudScreen))
                                     && (!UI.EventSystem.IsPointerOverGameObject() || InputController.Instance.Mode != InputController.InputMode.KeyboardAndMouse);
            _pathHighlighter.enabled = HighlightPath && allowHighlightPath;

            _vestPanel.ManualUpdate();

            // The compacted log shows only when the full log view is not open, the setting is on
            // and the log has entries.
            _compactedCombatLogView.gameObject.SetActive(!UI.IsShowing<CombatLogView>()
                                                         && SingletonMonoBehaviour<GameSettings>.Instance.ShowCompactedCombatLog
                                                         && _combatLog.Values.Count > 0);
            
            // The list is walked from the end, so removing an entry never shifts the entries still
            // to be visited. Each bar is released before its object goes back to the pool.
            for (int i = _creatureHealthBars.Count - 1; i >= 0; i--)
            {
                var bar = _creatureHealthBars[i];
                if (bar.IsDead)
                {
                    _creatureHealthBars.Remove(bar);
                    bar.Release();
                    _creatureHealthBarHintsPool.Put(bar.gameObject);
                }
            }

            for (int i = _flyingDamage.Count - 1; i >= 0; i--)
            {
                var text = _flyingDamage[i];
                if (text.Finished)
                {
                    _flyingDamage.Remove(text);
                    text.Release();
                    _flyingDamageHintsPool.Put(text.gameObject);
                }
            }
        }

        private void MapButtonOnClick(CommonButton obj, int clickCount)
        {
            // ScanMonsters is cleared before the minimap opens.
            _locationMetadata.ScanMonsters = false;
            UI.Chain<MinimapScreen>().Show(true).SetBackOnBackgroundClick();
        }

        private void HeroProfileButtonOnClick(CommonButton obj, int clickCount)
        {
            ToggleHealthMonitor();
        }

        private void ImplantsButtonOnClick(CommonButton arg1, int arg2)
        {
            if (_creatures.Player.MutatedQuasimorph)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.MutatedToBaron);
                return;
            }
            UI.Chain<ActiveImplantsWindow>().Show(true).SetBackOnBackgroundClick();
        }

        private void InventoryButtonOnClick(CommonButton obj, int clickCount)
        {
            // CanUseInventory returns the reason through its out value, and that reason picks the
            // limits tooltip.
            if (!PlayerInteractionSystem.CanUseInventory(_creatures, out var t))
            {
                TooltipFactory.Instance.ShowLimitsTooltip(t);
                return;
            } 
            UI.Chain<InventoryScreen>().Show(true).Invoke(v =>
            {
                v.ConfigureTabs(null);
            }).SetBackOnBackgroundClick();
        }

        private void SkullButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_creatures.Player.MutatedQuasimorph)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.MutatedToBaron);
                return;
            }
            UI.Chain<SkullProjectScreen>().Show(true).SetBackOnBackgroundClick();
        }

        private void MercenaryButtonOnClick(CommonButton obj, int clickCount)
        {
            ToggleMercClass();
        }

        private void CompactedCombatLogViewOnClicked()
        {
            var input = InputController.Instance;
            // Does nothing when the log is empty. In keyboard-and-mouse mode, a click toggles
            // between expanded (height 194) and collapsed (height 24); InputModeChanged uses the
            // same 24. In other modes, the compacted view is hidden and the full view opens; its
            // click callback hides it, and then Update can show the compacted view again.
            if (_combatLog.Values.Count == 0) return;
            if (input.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                var rectTransform = _compactedCombatLogView.transform as RectTransform;
                if (_compactedCombatLogView.IsCompactedMode)
                {
                    _compactedCombatLogView.Expand();
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 194);
                }
                else 
                {
                    _compactedCombatLogView.Collapse();
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 24);
                }
            }
            else
            {
                _compactedCombatLogView.gameObject.SetActive(false);
                UI.Chain<CombatLogView>().Invoke(v =>
                {
                    v.Configure(true, false, FullCombatLogViewClicked);
                })
                .Show(true)
                .SetBackgroundColor(Colors.Transparent)
                .SetBackOnBackgroundClick();
            }
        }

        private void FullCombatLogViewClicked()
        {
            UI.Hide<CombatLogView>();
        }

        private void ObjectivesButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_creatures.Player.MutatedQuasimorph)
            {
                TooltipFactory.Instance.ShowLimitsTooltip(LimitsTooltip.LimitType.MutatedToBaron);
                return;
            }
            UI.Chain<ManageRaidScreen>().Show(true).SetBackOnBackgroundClick();
        }

        private void InputModeChanged(InputController.InputMode obj)
        {
            // The highlighter is turned off on every mode change; Update turns it back on in a
            // later frame if its checks allow.
            _pathHighlighter.enabled = false;

            // Необходимо "сжать" лог если переключились из мыши в геймпад/тач
            if (obj != InputController.InputMode.KeyboardAndMouse && !_compactedCombatLogView.IsCompactedMode && _compactedCombatLogView.gameObject.activeSelf)
            {
                var rectTransform = _compactedCombatLogView.transform as RectTransform;
                _compactedCombatLogView.Collapse();
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 24);
            }
        }

        private void OnMobHudHealthChanged()
        {
            // Every bar is released and returned to the pool. Unless the new setting is Off, each
            // monster is then tracked again, so bars are rebuilt under the new setting.
            for (int i = _creatureHealthBars.Count - 1; i >= 0; i--)
            {
                var bar = _creatureHealthBars[i];
                _creatureHealthBars.Remove(bar);
                bar.Release();
                _creatureHealthBarHintsPool.Put(bar.gameObject);
            }
            
            if (SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth != CreatureHealthBarHint.GameSetting.Off)
            {
                foreach (var creature in _creatures.Monsters)
                {
                    TrackMonsterBar(creature);
                }
            }
        }
    }
}
