/*
 * Builds every kind of hover tooltip the game shows from one shared PropertiesTooltip panel,
 * filling it with pooled property rows, break lines, item-icon grids, a resist-icon row and a few
 * single-instance blocks. Most Build methods first call BuildEmptyTooltip, which returns every
 * pooled piece through ReturnAllToPools, resets width, right caption, second caption and colour
 * scheme, and reactivates the panel. They then append rows in display order through
 * AddPanelToTooltip and the block helpers. Item and ammo-slot tooltips are handed to an
 * ItemTooltipBuilder that is resolved against the injected State before each use. The last item,
 * record, ammo flag and mouse position are stored so BuildItemAdditionalTooltip and
 * RestoreItemTooltip can rebuild them. Icon grids must be bracketed by
 * StartItemIconsBlock/EndItemIconsBlock and resist icons by BeginResistsBlock/EndResistsBlock,
 * because the End calls lay out, size and show the block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Single scene-wide instance. Every properties tooltip goes into the same _tooltip panel, so
    /// building a new one discards whatever the previous build added.
    /// </summary>
    public class TooltipFactory : SingletonMonoBehaviour<TooltipFactory>
    {
        /// <summary>
        /// Base width for normal tooltips. DefaultTooltipWidth returns it when
        /// GameSettings.LargeText is off and returns _largeTextDefaultTooltipWidth when it is on.
        /// </summary>
        [SerializeField] private float _defaultTooltipWidth = 100f;

        [SerializeField] private float _largeTextDefaultTooltipWidth = 220f;

        /// <summary>
        /// Width for tooltips built with wide = true, such as the mercenary and perk tooltips. It
        /// is swapped for _largeTextWideTooltipWidth under large text.
        /// </summary>
        [SerializeField] private float _wideTooltipWidth = 100f;

        [SerializeField] private float _largeTextWideTooltipWidth = 250f;

        /// <summary>
        /// Separate one-line text tooltip. It is shown and hidden on its own and is not affected by
        /// BuildEmptyTooltip or ReturnAllToPools.
        /// </summary>
        [SerializeField] private SimpleTextTooltip _simpleTextTooltip;

        /// <summary>
        /// Popup shown by ShowLimitsTooltip. It is placed and faded independently of the main
        /// properties panel.
        /// </summary>
        [SerializeField] private LimitsTooltip _limitsTooltip;

        [SerializeField] private Color _redPropertyColor;

        /// <summary>
        /// Name colour given to every row when it is taken from the pool and again when it is
        /// returned, so a row that was coloured in one tooltip does not carry that colour into the
        /// next.
        /// </summary>
        [SerializeField] private Color _normalPropertyColor;

        /// <summary>
        /// Colour passed with most first captions. FirstLetterColor exposes it to outside builders
        /// such as ItemTooltipBuilder.
        /// </summary>
        [SerializeField] private Color _captionFirstLetterColor = Color.white;

        /// <summary>
        /// Caption colour used by red-themed tooltips: wounds, status effects, pain shock and
        /// hunger.
        /// </summary>
        [SerializeField] private Color _captionFirstLetterRedColor = Color.white;

        /// <summary>
        /// Colour wrapped around the numeric parts of trigger and passive perk descriptions (hunger
        /// cost, cooldown, experience gain) so they stand out inside DarkYellow text.
        /// </summary>
        [SerializeField] private Color _perkDescSolidColor = Color.white;

        /// <summary>
        /// The one panel that all builders fill. AddContent attaches rows and blocks to it in call
        /// order.
        /// </summary>
        [SerializeField] private PropertiesTooltip _tooltip;

        /// <summary>
        /// The blocks from here down to the reputation wing exist once each and are not pooled. A
        /// builder attaches and activates one when needed, and ReturnAllToPools deactivates them
        /// all before the next build.
        /// </summary>
        [SerializeField] private ExpBlock _expBlock;

        [SerializeField] private NoDataBlock _noDataBlock;

        [SerializeField] private FalloffBlock _falloffBlock;

        [SerializeField] private RectTransform _redSeparator;

        [SerializeField] private TooltipReputationWing _tooltipReputationWing;

        /// <summary>
        /// Grids indexed by blockIndex. Awake creates one list of used icons in
        /// _usedTooltipItemIcons for each index, so the index passed to the icon methods must be
        /// below this array's length.
        /// </summary>
        [SerializeField] private RectTransform[] _itemsGridBlocks;

        [SerializeField] private RectTransform _resistsGridBlock;

        /// <summary>
        /// The four pools supply reusable objects. Each object taken is recorded in a matching used
        /// list so ReturnAllToPools can put it back.
        /// </summary>
        [SerializeField] private Pool _smallItemIconsPool;

        [SerializeField] private Pool _itemPropertiesPool;

        [SerializeField] private Pool _breakLinesPool;

        [SerializeField] private Pool _resistIconsPool;

        /// <summary>
        /// Injected game state. The cached-looking properties below still call _state.Get on every
        /// access, so they always read the current instance.
        /// </summary>
        [InjectState]
        private readonly State _state;

        /// <summary>
        /// Mercenary used for item and mutation tooltips when no dungeon player exists, for example
        /// outside a raid. It is set and cleared only through SetCurrentMercenary and
        /// ReleaseCurrentMercenary.
        /// </summary>
        private Mercenary _currentMercenary;


        /// <summary>
        /// Rows handed out by AddPanelToTooltip since the last ReturnAllToPools, in display order.
        /// </summary>
        private readonly List<TooltipProperty> _usedPropertyPanels = new List<TooltipProperty>();

        /// <summary>
        /// Icons per grid index. Wide icons are inserted at the front and narrow ones appended, and
        /// this list order is the order EndItemIconsBlock lays them out in.
        /// </summary>
        private readonly Dictionary<int, List<TooltipItemIcon>> _usedTooltipItemIcons = new Dictionary<int, List<TooltipItemIcon>>();

        private readonly List<GameObject> _usedBreakLines = new List<GameObject>();

        /// <summary>
        /// Scratch list reused by EndItemIconsBlock to avoid allocating a new position list for
        /// every layout.
        /// </summary>
        private readonly List<Vector2> _iconPositions = new List<Vector2>();


        /// <summary>
        /// Attached-effect ids already shown in the current BuildWoundTooltip. It is cleared at the
        /// start of that method so each status row appears once even when several wounds share it.
        /// </summary>
        private readonly List<string> _attachedEffectsIds = new List<string>();

        /// <summary>
        /// Scratch collections reused across calls. Each user clears the one it needs before
        /// filling it: _strCache for distinct price items, _strFloatCache for summed wound effects,
        /// and the two spaceship caches for magnum perk parameters.
        /// </summary>
        private readonly List<string> _strCache = new List<string>();
        private readonly Dictionary<string, float> _strFloatCache = new Dictionary<string, float>();

        private readonly List<MagnumParameter> _spaceshipParametersCache = new List<MagnumParameter>();
        private readonly List<MagnumParameterModifier> _spaceshipModifiersCache = new List<MagnumParameterModifier>();

        private MagnumCargo MagnumCargo => _state.Get<MagnumCargo>();

        private MagnumProgression MagnumSpaceship => _state.Get<MagnumProgression>();

        private ItemsPrices ItemsPrices => _state.Get<ItemsPrices>();

        private SpaceTime SpaceTime => _state.Get<SpaceTime>();

        /// <summary>
        /// Created in Awake with a reference back to this factory. Its dependencies are injected by
        /// _state.Resolve right before every build call.
        /// </summary>
        private ItemTooltipBuilder _itemTooltipBuilder;

        /// <summary>
        /// Left padding of the resist row as authored. BeginResistsBlock restores it and
        /// OffsetLeftResistsBlock adds to it, so offsets never accumulate across tooltips.
        /// </summary>
        private int _resistsGroupDefaultPaddingLeft;

        /// <summary>
        /// Last item shown. Only one of _lastShowedItem and _lastShowedItemRecord is set by the
        /// item builders, and ammo slots set the record. The additional and restore calls choose
        /// their rebuild path from these fields and _lastShowedIsAmmoSlot.
        /// </summary>
        private BasePickupItem _lastShowedItem;

        private BasePickupItemRecord _lastShowedItemRecord;
        private BasePickupItemRecord _lastShowedOverrideAmmoRecord;

        private bool _lastShowedIsAmmoSlot;

        readonly private List<ResistIconTooltipAdapter> _usedResistIcons = new List<ResistIconTooltipAdapter>();

        /// <summary>
        /// Screen-space mouse position captured when the item tooltip was first built. ForceRefresh
        /// is given this position later, so an extended or restored tooltip reappears where the
        /// original was opened rather than at the current pointer.
        /// </summary>
        private Vector2 _lastItemMousePos;

        /// <summary>
        /// True only while the panel is active and is either showing its extra-hint line or already
        /// holding the additional item view.
        /// </summary>
        public bool IsTooltipWithAdditHintActive => _tooltip.gameObject.activeSelf && (_tooltip.AdditionalHintActive || _tooltip.IsAdditionalTooltip);

        public Color FirstLetterColor => _captionFirstLetterColor;

        public Color FirstLetterRedColor => _captionFirstLetterRedColor;

        /// <summary>
        /// Read from GameSettings on every access, so switching the large-text option takes effect
        /// on the next build without any reset here.
        /// </summary>
        public float DefaultTooltipWidth => SingletonMonoBehaviour<GameSettings>.Instance.LargeText ? _largeTextDefaultTooltipWidth : _defaultTooltipWidth;

        public float WideTooltipWidth => SingletonMonoBehaviour<GameSettings>.Instance.LargeText ? _largeTextWideTooltipWidth : _wideTooltipWidth;

        /// <summary>
        /// The base Awake runs first, then the item builder is created. Per-grid icon lists are
        /// keyed 0 to Length-1 to match _itemsGridBlocks. The resist row's left padding is read
        /// once, so later offsets stay relative to the authored value.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _itemTooltipBuilder = new ItemTooltipBuilder(this);

            for (int i = 0; i < _itemsGridBlocks.Length; i++)
            {
                _usedTooltipItemIcons.Add(i, new List<TooltipItemIcon>());
            }

            var horizontalLayoutGroup = _resistsGridBlock.GetComponent<HorizontalLayoutGroup>();
            _resistsGroupDefaultPaddingLeft = horizontalLayoutGroup.padding.left;
        }

        public void SetCurrentMercenary(Mercenary mercenary)
        {
            _currentMercenary = mercenary;
        }

        /// <summary>
        /// Clears the mercenary only when the caller releases the one currently stored. A late
        /// release from a screen that set an older mercenary therefore cannot wipe a newer one.
        /// </summary>
        public void ReleaseCurrentMercenary(Mercenary mercenary)
        {
            if (_currentMercenary != null && _currentMercenary.Equals(mercenary))
            {
                _currentMercenary = null;
            }
        }

        /// <summary>
        /// Colour is forced to green on every show. SetSimpleTextTooltipColor must be called after
        /// this to get any other colour.
        /// </summary>
        public void ShowSimpleTextTooltip(string desc)
        {
            _simpleTextTooltip.gameObject.SetActive(true);

            _simpleTextTooltip.Initialize(DefaultTooltipWidth, desc);

            _simpleTextTooltip.SetTextColor(Colors.Green);
        }

        public void SetSimpleTextTooltipColor(Color color)
        {
            _simpleTextTooltip.SetTextColor(color);
        }

        public void HideSimpleTextTooltip()
        {
            _simpleTextTooltip.gameObject.SetActive(false);
        }

        /// <summary>
        /// Remembers whether the popup was already visible, then deactivates and reactivates it
        /// around Initialize so each call starts the object again from an enabled state.
        /// </summary>
        public void ShowLimitsTooltip(LimitsTooltip.LimitType limitType = LimitsTooltip.LimitType.NoInventory)
        {
            var prevState = _limitsTooltip.gameObject.activeSelf;

            _limitsTooltip.gameObject.SetActive(false);
            _limitsTooltip.Initialize(1f, limitType);
            _limitsTooltip.gameObject.SetActive(true);

            RectTransform rt = _limitsTooltip.transform as RectTransform;
            // With a gamepad or other non-mouse input the popup is pinned to the top centre, 20
            // units below the anchor, and stops repositioning. With keyboard and mouse it is
            // anchored top-left and RecalculatePositionOnUpdate keeps moving it each frame.
            if (SingletonMonoBehaviour<InputController>.Instance.Mode != InputController.InputMode.KeyboardAndMouse)
            {
                rt.anchorMin = new Vector2(0.5f, 1f);
                rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
                rt.anchoredPosition = new Vector2(0f, -20f);
                _limitsTooltip.RecalculatePositionOnUpdate = false;
            }
            else
            {
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                _limitsTooltip.RecalculatePositionOnUpdate = true;

                // The dungeon HUD run notification is played for every limit type except the Baron
                // mutation and mercenary change, and only in keyboard-and-mouse mode.
                if (limitType != LimitsTooltip.LimitType.MutatedToBaron && limitType != LimitsTooltip.LimitType.ChangedMercenary)
                {
                    var notification = UI.Get<DungeonHudScreen>();
                    notification.PlayRunNotification();
                }
            }

            // Fires only when the popup was already showing before this call. A repeated trigger
            // therefore starts the final fade on the freshly initialised popup.
            if (prevState)
            {
                _limitsTooltip.FinalFade();
            }

            // The empty-attack sound goes through TryPlayUniqueUiSound, so rapid repeats of the
            // limits popup do not stack the sound on top of itself.
            SingletonMonoBehaviour<SoundController>.Instance.TryPlayUniqueUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, 1f);
        }

        public void MakeTooltipFinalFade()
        {
            _tooltip.FinalFade();
        }

        /// <summary>
        /// Shared first step of most builders. Pooled content is returned while the panel is
        /// switched off, then width, right caption, second caption and colour scheme are reset.
        /// Caption1 is not touched here and is left to each caller. The same _tooltip instance is
        /// returned on every call.
        /// </summary>
        public PropertiesTooltip BuildEmptyTooltip(bool wide = false, bool red = false)
        {
            ReturnAllToPools();
            _tooltip.gameObject.SetActive(false);

            _tooltip.SetWidth(wide ? WideTooltipWidth : DefaultTooltipWidth);

            _tooltip.SetCaption1Right(string.Empty);
            _tooltip.SetCaption2(string.Empty);

            if (red)
            {
                _tooltip.MakeRed();
            }
            else
            {
                _tooltip.MakeGreen();
            }

            _tooltip.gameObject.SetActive(true);

            return _tooltip;
        }

        /// <summary>
        /// Shows three penalties derived from carried weight. Each is negated so that a heavier
        /// load reads as a loss.
        /// </summary>
        public void BuildInventoryWeightTooltip(Mercenary mercenary)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.caption.equipmentweight"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get("ui.label.modificator"));

            // Example: weight 12 and dodge multiplier 0.5 give -6, which To100Percent(-0.06) shows
            // as a percentage. It is marked Lower only when negative, so zero weight shows no
            // comparison arrow.
            float dodgeMod = -mercenary.CreatureData.GetItemsWeight() * mercenary.CreatureData.GetWeightAffectDodgeMult();
            AddPanelToTooltip().Initialize(ItemPropertyType.DodgeChance, FormatHelper.To100Percent(dodgeMod / 100f), dodgeMod < 0 ? TooltipProperty.ComprasionType.Lower : TooltipProperty.ComprasionType.None);

            float throwbackMod = -mercenary.CreatureData.GetItemsWeight() * Data.Global.BaseWeightAffectThrowbackMult;
            // Classified against plus or minus 0.5 instead of zero, so small values show no arrow.
            // Example: weight 20 times a global multiplier of 0.1 gives -2, which is at or below
            // -0.5 and is marked Higher. Any value between -0.5 and 0.5 stays None.
            TooltipProperty.ComprasionType throwbackComprasion = throwbackMod >= 0.5f ? TooltipProperty.ComprasionType.Lower : throwbackMod <= -0.5f ? TooltipProperty.ComprasionType.Higher : TooltipProperty.ComprasionType.None;

            AddPanelToTooltip().SetIcon("common_throwback").LocalizeName("tooltip.ThrowbackChance").SetValue(FormatHelper.To100Percent(throwbackMod / 100f), true).Compare(throwbackComprasion);

            // The drain is negated as well. It is tagged Lower whenever nonzero, and only an exact
            // zero gets no comparison.
            float satietyRegen = -mercenary.CreatureData.GetItemsWeightSatietyDrain();
            AddPanelToTooltip().SetIcon("common_food").LocalizeName("tooltip.SatietyDrain").SetValue(FormatHelper.WrapInCal(satietyRegen, true), true).Compare(satietyRegen == 0 ? TooltipProperty.ComprasionType.None : TooltipProperty.ComprasionType.Lower);
        }

        /// <summary>
        /// Rows appear only when meaningful. Fire rate needs more than one cast, ammo cost needs a
        /// positive value, accuracy needs a nonzero value and scatter is for ranged modes only. The
        /// damage modifier row is always added.
        /// </summary>
        public void BuildFiremodeTooltip(FireModeRecord fireModeRecord, bool isMelee, Player player)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get($"firemode.{fireModeRecord.Id}.name"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get(isMelee ? "firemode.melee.caption" : "firemode.range.caption"));

            if (fireModeRecord.WeaponCastsCount > 1)
            {
                AddPanelToTooltip().SetIcon(isMelee ? "common_strikerate" : "common_firerate").LocalizeName(isMelee ? "tooltip.Strikerate" : "tooltip.Firerate").SetValue(FormatHelper.FormatValue(fireModeRecord.WeaponCastsCount, EffectViewShowValueFormat.Raw));
            }

            // Below a multiplier of 1 the damage row switches to the red icon and light-red text.
            // The If helper applies the colour lambda only when its condition holds.
            AddPanelToTooltip().SetIcon(fireModeRecord.DamageMult < 1f ? "common_damage_red" : "common_damage").LocalizeName("tooltip.damage_modifier").SetValue(FormatHelper.To100Percent(fireModeRecord.DamageMult)).If(fireModeRecord.DamageMult < 1f, p => p.SetTextColor(Colors.LightRed));

            if (fireModeRecord.AmmoPerShot > 0)
            {
                AddPanelToTooltip().SetIcon("common_ammo_consumption").LocalizeName("tooltip.ammo_consumption").SetValue(FormatHelper.FormatValue(fireModeRecord.AmmoPerShot, EffectViewShowValueFormat.Raw));
            }

            if (fireModeRecord.Accuracy != 0)
            {
                bool accuracyIsLower = fireModeRecord.Accuracy < 0;
                AddPanelToTooltip().SetIcon(accuracyIsLower ? "common_accuracy_red" : "common_accuracy").LocalizeName("tooltip.Accuracy").SetValue(FormatHelper.To100Percent(fireModeRecord.Accuracy, true)).If(accuracyIsLower, p => p.SetTextColor(Colors.LightRed));
            }

            // Null when no weapon is equipped. The scatter bonus then falls back to 0 and
            // GetScatterAngleMult receives null.
            WeaponRecord wRecord = player.CreatureData.Inventory.CurrentWeapon != null ? player.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>() : null;

            // Scatter equals (mode angle + weapon bonus) times the creature multiplier. Example: 5
            // + 2 = 7 degrees, times 1.2, gives 8.4, which the " 0.0" custom format below prints
            // as " 8.4°" with a leading space.
            float scatterAngle = (fireModeRecord.ScatterAngle + (wRecord?.BonusScatterAngle ?? 0)) * player.Mercenary.CreatureData.GetScatterAngleMult(wRecord);

            // Mathf.Epsilon comparison hides the row for angles that are zero or within float
            // noise of zero, in either sign.
            if (!isMelee && Mathf.Abs(scatterAngle) > Mathf.Epsilon)
            {
                AddPanelToTooltip().SetIcon("common_scatterangle").LocalizeName("tooltip.ScatterAngle").SetValue(string.Format("{0: 0.0}°", scatterAngle));
            }
        }

        /// <summary>
        /// Built wide. With no mercenary it shows the raw profile values and that profile's talent
        /// perk. With a mercenary it shows live values computed by CreatureData and WoundSystem
        /// plus the parameters of the first perk in the mercenary's Perks list.
        /// </summary>
        public void BuildMercenaryTooltip(Mercenary mercenary, MercenaryProfileRecord mercenaryProfile)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip(true);
            tooltip.SetCaption1(Localization.Get("spec." + mercenaryProfile.Id + ".name").ToUpper(), _captionFirstLetterColor);

            // The class line falls back to the "no class" label both for a null mercenary and for
            // one with an empty class id.
            if (mercenary != null && !string.IsNullOrEmpty(mercenary.MercClassId))
            {
                tooltip.SetCaption2(Localization.Get("class." + mercenary.MercClassId + ".name"));
            }
            else
            {
                tooltip.SetCaption2(Localization.Get("ui.label.noclass"));
            }

            if (mercenary == null)
            {
                AddPanelToTooltip().SetIcon("common_health").LocalizeName("tooltip.Health").SetValue($"{mercenaryProfile.Health}");
                AddPanelToTooltip().SetIcon("common_damage_melee").LocalizeName("tooltip.MeleeDamage").SetValue($"{mercenaryProfile.MeleeDamage.minDmg} - {mercenaryProfile.MeleeDamage.maxDmg}");
                AddPanelToTooltip().SetIcon("common_critdamage").LocalizeName("tooltip.CritDamage").SetValue(FormatHelper.To100Percent(mercenaryProfile.MeleeDamage.critDmg));
                AddPanelToTooltip().SetIcon("common_accuracy_melee").LocalizeName("tooltip.MeleeAccuracy").SetValue(FormatHelper.To100Percent(mercenaryProfile.MeleeAccuracy));
                AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.RangeAccuracy").SetValue(FormatHelper.To100Percent(mercenaryProfile.RangeAccuracy));
                AddPanelToTooltip().Initialize(ItemPropertyType.DodgeChance, FormatHelper.To100Percent(mercenaryProfile.Dodge));
                AddPanelToTooltip().Initialize(ItemPropertyType.StarvationLimit, FormatHelper.WrapInCal(mercenaryProfile.StarvationLimit));
                AddPanelToTooltip().SetIcon("common_vision").LocalizeName("tooltip.SightRange").SetValue($"{mercenaryProfile.Los}");
                AddPanelToTooltip().SetIcon("common_pain").LocalizeName("tooltip.PainThresholdLimit").SetValue($"{mercenaryProfile.PainThresholdLimit}");
                AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("ui.mercclass.added_wound_chance_mult").SetValue(FormatHelper.To100Percent(mercenaryProfile.AttackWoundChanceMult, true));
                AddPanelToTooltip().SetIcon("common_shield").LocalizeName("ui.mercclass.wound_chance_mult").SetValue(FormatHelper.To100Percent(mercenaryProfile.ReceiveWoundChanceMult, true));
                PerkRecord perk = Data.Perks.GetRecord(mercenaryProfile.TalentPerkId);
                AddPerkParameters(perk.Parameters);
            }
            else
            {
                AddPanelToTooltip().SetIcon("common_health").LocalizeName("tooltip.Health").SetValue($"{mercenary.CreatureData.Health.MaxValue}");
                AddPanelToTooltip().SetIcon("common_damage_melee").LocalizeName("tooltip.MeleeDamage").SetValue($"{mercenary.CreatureData.MeleeDamage.minDmg} - {mercenary.CreatureData.MeleeDamage.maxDmg}");
                // Live critical damage adds the creature's crit bonus on top of the melee base.
                // The profile branch shows the base alone.
                AddPanelToTooltip().SetIcon("common_critdamage").LocalizeName("tooltip.CritDamage").SetValue(FormatHelper.To100Percent(mercenary.CreatureData.MeleeDamage.critDmg + mercenary.CreatureData.GetCritDamageBonus()));
                AddPanelToTooltip().SetIcon("common_accuracy_melee").LocalizeName("tooltip.MeleeAccuracy").SetValue(FormatHelper.To100Percent(mercenary.CreatureData.GetMeleeAccuracyNorm()));
                AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.RangeAccuracy").SetValue(FormatHelper.To100Percent(mercenary.CreatureData.GetRangeAccuracyNorm()));
                AddPanelToTooltip().Initialize(ItemPropertyType.DodgeChance, FormatHelper.To100Percent(mercenary.CreatureData.GetDodge(1f)));
                AddPanelToTooltip().Initialize(ItemPropertyType.StarvationLimit, FormatHelper.WrapInCal(mercenary.CreatureData.Starvation.MaxLevel));
                AddPanelToTooltip().SetIcon("common_vision").LocalizeName("tooltip.SightRange").SetValue($"{mercenary.CreatureData.BaseLosLevel}");
                AddPanelToTooltip().SetIcon("common_pain").LocalizeName("tooltip.PainThresholdLimit").SetValue($"{mercenary.CreatureData.PainThreshold.MaxLevel}");

                AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("ui.mercclass.added_wound_chance_mult").SetValue(FormatHelper.To100Percent(WoundSystem.CalculateWoundAttackChance(mercenary.CreatureData), true));
                AddPanelToTooltip().SetIcon("common_shield").LocalizeName("ui.mercclass.wound_chance_mult").SetValue(FormatHelper.To100Percent(WoundSystem.CalculateWoundReceiveChance(mercenary.CreatureData), true));
                // Uses index 0 of the Perks list, so a mercenary passed here is expected to have
                // at least one perk.
                AddPerkParameters(mercenary.CreatureData.Perks[0].Parameters);
            }
        }

        /// <summary>
        /// The second caption is set only for the three listed contexts. Any other context keeps
        /// the empty second caption left by BuildEmptyTooltip.
        /// </summary>
        public void BuildFactionTooltip(Faction faction, FactionFlagIcon.FactionContext factionContext)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get($"faction.{faction.Id}.name"), _captionFirstLetterColor);

            switch (factionContext)
            {
                case FactionFlagIcon.FactionContext.StationOwner:
                    tooltip.SetCaption2(Localization.Get("ui.label.stationwner"));
                    break;
                case FactionFlagIcon.FactionContext.Beneficiary:
                    tooltip.SetCaption2(Localization.Get("ui.property.Beneficiary"));
                    break;
                case FactionFlagIcon.FactionContext.Victim:
                    tooltip.SetCaption2(Localization.Get("ui.property.Victim"));
                    break;
            }

            // Reputation is rounded to the nearest integer for display. Example: -3.6 becomes "-4"
            // and 2.4 becomes "2". The negative check below uses the unrounded value, so -0.4
            // still colours the row red while showing "0".
            string reputationValue = Mathf.RoundToInt(faction.PlayerReputation).ToString();

            TooltipProperty p = AddPanelToTooltip();
            p.Initialize(ItemPropertyType.Reputation, reputationValue, TooltipProperty.ComprasionType.None);

            if (faction.PlayerReputation < 0)
            {
                p.SetValueColor(Colors.LightRed);
                p.SetNameColor(Colors.LightRed);
            }

            AddPanelToTooltip().Initialize(ItemPropertyType.Power, $"{faction.Power}");
            AddPanelToTooltip().Initialize(ItemPropertyType.Technology, $"{faction.CurrentTechLevel}");
        }

        /// <summary>
        /// The first caption and every row appear only when the faction has a current strategy.
        /// With an empty strategy id the tooltip holds just the "selected strategy" second caption.
        /// </summary>
        public void BuildFactionStrategyTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption2(Localization.Get("ui.label.selected_strategy"));

            if (!string.IsNullOrEmpty(faction.CurrentStrategy))
            {
                FactionStrategyRecord factionStrategyRecord = Data.FactionStrategies.GetRecord(faction.CurrentStrategy);

                tooltip.SetCaption1(FormatHelper.GetStrategyName(factionStrategyRecord.Id), _captionFirstLetterColor);

                // Kept in a variable because duration conditions later overwrite this description
                // row's icon and value with the time left, instead of adding a separate row.
                TooltipProperty strategyProperty = AddPanelToTooltip().SetIcon("common_flag_yellow").SetMultilineName(FormatHelper.GetStrategyDesc(factionStrategyRecord.Id)).SetNameColor(Colors.Yellow);

                // Fail conditions are scanned only for the minimum-duration entry. Its countdown
                // is the strategy end time minus the current space time, shown through
                // ToLocalizedDaysAndHours.
                foreach (PerkParameter perkParameter in factionStrategyRecord.FailConditions)
                {
                    if (perkParameter.Name == "IStrategyDurationMin")
                    {
                        TimeSpan timeLeft = faction.StratProgData.StrategyEndTime - _state.Get<SpaceTime>().Time;
                        strategyProperty.SetIcon("common_time_round_yellow");
                        strategyProperty.SetValue(FormatHelper.ToLocalizedDaysAndHours(timeLeft));
                    }
                }

                // Each win condition adds at most one progress row, chosen by parameter name.
                // Current progress is shown plain and the "/target" suffix is wrapped in
                // DarkYellow. Names not listed produce nothing.
                foreach (PerkParameter winParam in factionStrategyRecord.WinConditions)
                {
                    if (winParam.Name == "IReputation")
                    {
                        string factionId = faction.Id;
                        // The reputation goal may concern another faction. An SFaction entry in
                        // the same win conditions replaces the faction being checked.
                        if (factionStrategyRecord.WinConditions.TryGetValue<string>("SFaction", out var sfaction))
                        {
                            factionId = sfaction;
                        }

                        Faction targetFaction = _state.Get<Factions>().Get(factionId);

                        // Once reputation reaches the target, the "/target" suffix is left
                        // uncoloured. Example: reputation 12.4 with target 20 shows "12" followed
                        // by a DarkYellow "/20", while 25.0 shows "25/20" in plain text.
                        bool reputationEqual = targetFaction.PlayerReputation >= winParam.IntVal;

                        string compareVal = $"/{winParam.IntVal}";
                        string realCompareVal = string.Format("{0:F0}", targetFaction.PlayerReputation) + (reputationEqual ? compareVal : FormatHelper.WrapInColor(compareVal, Colors.DarkYellow));

                        AddPanelToTooltip().SetIcon("common_reputation").LocalizeName("tooltip.Reputation").SetValue(realCompareVal);
                    }

                    if (winParam.Name == "SFinishMission")
                    {
                        // Progress is binary. "1/1" when the story mission id is in
                        // FinishedStoryMissions, otherwise "0" with a DarkYellow "/1".
                        bool finished = _state.Get<StoryTriggers>().FinishedStoryMissions.Contains(winParam.StrVal);

                        AddPanelToTooltip().SetIcon("common_crown").LocalizeName($"mission.{winParam.StrVal}.name").SetValue(finished ? "1/1" : "0" + FormatHelper.WrapInColor("/1", Colors.DarkYellow));
                    }

                    if (winParam.Name == "IGainPower")
                    {
                        // Power gained since the strategy started, measured against the power
                        // recorded in StratProgData. Example: power 340 with a recorded 300 shows
                        // "40/target". It can go negative if the faction lost power.
                        int dp = faction.Power - faction.StratProgData.Power;

                        AddPanelToTooltip().SetIcon("common_power").LocalizeName("ui.label.faction_power").SetValue(dp + FormatHelper.WrapInColor($"/{winParam.IntVal}", Colors.DarkYellow));
                    }

                    if (winParam.Name == "IGainTechLevels")
                    {
                        int dt = faction.CurrentTechLevel - faction.StratProgData.TechLevel;

                        AddPanelToTooltip().SetIcon("common_technology").LocalizeName("ui.label.faction_techs").SetValue(dt + FormatHelper.WrapInColor($"/{winParam.IntVal}", Colors.DarkYellow));
                    }

                    if (winParam.Name == "FGainReputation")
                    {
                        // Same delta idea for reputation. The float delta is printed with F0 and
                        // the float target is rounded with RoundToInt.
                        float dr = faction.PlayerReputation - faction.StratProgData.Reputation;

                        AddPanelToTooltip().SetIcon("common_reputation").LocalizeName("tooltip.Reputation").SetValue(string.Format("{0:F0}", dr) + FormatHelper.WrapInColor($"/{Mathf.RoundToInt(winParam.FloatVal)}", Colors.DarkYellow));
                    }

                    if (winParam.Name == "ICaptureStations")
                    {
                        AddPanelToTooltip().SetIcon("common_location").LocalizeName("ui.label.faction_stations").SetValue(faction.StratProgData.StationsCaptured + FormatHelper.WrapInColor($"/{winParam.IntVal}", Colors.DarkYellow));
                    }

                    if (winParam.Name == "SLocationCapture")
                    {
                        // Two variants. With ILocationCaptureCount the stored StationsCaptured
                        // counter is compared with that count. Otherwise, with
                        // ILocationCaptureTotal, stations are counted live. When neither key
                        // exists no row is added.
                        if (factionStrategyRecord.WinConditions.TryGetValue<int>("ILocationCaptureCount", out var loccapsimple))
                        {
                            AddPanelToTooltip().SetIcon("common_location").SetName(FormatHelper.SafeFormat(Localization.Get("ui.label.capture_stations_location"), Localization.Get($"spaceobject.{faction.StratProgData.StationsCapturedSOFilter}.name"))).SetValue(faction.StratProgData.StationsCaptured + FormatHelper.WrapInColor($"/{loccapsimple}", Colors.DarkYellow));
                        }
                        else
                        {
                            if (factionStrategyRecord.WinConditions.TryGetValue<int>("ILocationCaptureTotal", out var loccaptotal))
                            {
                                var stations = _state.Get<Stations>();

                                int capturedNow = 0;
                                // Live count of stations whose space object matches the strategy's
                                // filter and that this faction owns right now, regardless of when
                                // they were taken.
                                foreach (Station station in stations.Values)
                                {
                                    if (station.SpaceObjectId == faction.StratProgData.StationsCapturedSOFilter && station.OwnerFactionId == faction.Id)
                                    {
                                        capturedNow++;
                                    }
                                }

                                AddPanelToTooltip().SetIcon("common_location").SetName(FormatHelper.SafeFormat(Localization.Get("ui.label.total_stations_location"), Localization.Get($"spaceobject.{faction.StratProgData.StationsCapturedSOFilter}.name"))).SetValue(capturedNow + FormatHelper.WrapInColor($"/{loccaptotal}", Colors.DarkYellow));
                            }
                        }
                    }

                    if (winParam.Name == "SReceiveItem")
                    {
                        // The row appears only when the condition also carries IReceiveItemCount.
                        // The received amount is read from StratProgData by the item id held in
                        // StrVal.
                        if (factionStrategyRecord.WinConditions.TryGetValue<int>("IReceiveItemCount", out var rcount))
                        {
                            int rValue = faction.StratProgData.ReceivedItems[winParam.StrVal];

                            AddPanelToTooltip().SetIcon("common_items").LocalizeName($"item.{winParam.StrVal}.name").SetValue(rValue + FormatHelper.WrapInColor($"/{rcount}", Colors.DarkYellow));
                        }
                    }

                    if (winParam.Name == "SFactionDestroyed")
                    {
                        Faction targetFaction = _state.Get<Factions>().Get(winParam.StrVal);

                        var stations = _state.Get<Stations>();

                        int currentStations = 0;
                        // Counts stations still owned by the target faction. The condition shows
                        // 1/1 only when that count is zero.
                        foreach (Station station in stations.Values)
                        {
                            if (station.OwnerFactionId == targetFaction.Id)
                            {
                                currentStations++;
                            }
                        }

                        int isDestroyed = (currentStations > 0) ? 0 : 1;

                        AddPanelToTooltip().SetIcon("common_flag").SetMultilineName(FormatHelper.GetStrategyDesc(factionStrategyRecord.Id, "strategy.condition.DestroyedFraction")).SetValue(isDestroyed + FormatHelper.WrapInColor("/1", Colors.DarkYellow));
                    }

                    if (winParam.Name == "SMissionsCompleted")
                    {
                        if (factionStrategyRecord.WinConditions.TryGetValue<int>("IMissionsCompletedCount", out var requiredMissions))
                        {
                            int completedMissions = 0;
                            // A missing mission-type key leaves the completed count at 0 rather
                            // than failing the lookup. SFactionWarVictim below does the same with
                            // MissionsAgainst.
                            if (faction.StratProgData.MissionsOfType.ContainsKey(winParam.StrVal))
                            {
                                completedMissions = faction.StratProgData.MissionsOfType[winParam.StrVal];
                            }

                            AddPanelToTooltip().SetIcon("common_crown").SetMultilineName(FormatHelper.GetStrategyDesc(factionStrategyRecord.Id, "strategy.condition.SpecialMissions")).SetValue(completedMissions + FormatHelper.WrapInColor($"/{requiredMissions}", Colors.DarkYellow));
                        }
                    }

                    if (winParam.Name == "SFactionWarVictim")
                    {
                        if (factionStrategyRecord.WinConditions.TryGetValue<int>("IFactionWarMissionsCount", out var psscount))
                        {
                            int psscountNow = 0;
                            if (faction.StratProgData.MissionsAgainst.ContainsKey(winParam.StrVal))
                            {
                                psscountNow = faction.StratProgData.MissionsAgainst[winParam.StrVal];
                            }

                            AddPanelToTooltip().SetIcon("common_crown").SetMultilineName(FormatHelper.GetStrategyDesc(factionStrategyRecord.Id, "strategy.condition.MissionsCompleted")).SetValue(psscountNow + FormatHelper.WrapInColor($"/{psscount}", Colors.DarkYellow));
                        }
                    }

                    // Same countdown as in the fail-condition loop. A strategy listing the
                    // duration in both lists simply writes the same icon and value twice onto the
                    // description row.
                    if (winParam.Name == "IStrategyDurationMin")
                    {
                        TimeSpan timeLeft = faction.StratProgData.StrategyEndTime - _state.Get<SpaceTime>().Time;
                        strategyProperty.SetIcon("common_time_round_yellow");
                        strategyProperty.SetValue(FormatHelper.ToLocalizedDaysAndHours(timeLeft));
                    }

                    if (winParam.Name == "FPowerThreshold")
                    {
                        // The return values of these TryGetValue calls are not checked. Missing
                        // entries leave null or 0 in the out variables.
                        factionStrategyRecord.WinConditions.TryGetValue<string>("SFaction", out var factionId);
                        factionStrategyRecord.WinConditions.TryGetValue("FPowerInitialMin", out float minThreshold);
                        factionStrategyRecord.WinConditions.TryGetValue("FPowerThreshold", out float powerModifier);

                        Faction currentFaction = _state.Get<Factions>().Get(factionId);
                        // The target is the faction's recorded power stamp times FPowerThreshold,
                        // raised to at least FPowerInitialMin. Example: stamp 200 times 0.5 gives
                        // 100, which is below a minimum of 150, so "/150" is shown.
                        float startFactionPower = _state.Get<StoryTriggers>().TakeFactionPowerStamp(factionId);

                        startFactionPower *= powerModifier;

                        if (startFactionPower < minThreshold)
                        {
                            startFactionPower = minThreshold;
                        }

                        AddPanelToTooltip().SetIcon("common_power").LocalizeName("ui.label.faction_power").SetValue(currentFaction.Power + FormatHelper.WrapInColor($"/{startFactionPower:F0}", Colors.DarkYellow));
                    }
                }

                // Lists the localized names of the mission types the strategy weights, taken from
                // the second tuple element, as one comma-separated green line.
                if (factionStrategyRecord.ProcMissionWeights.Count > 0)
                {
                    string value = string.Join(", ", factionStrategyRecord.ProcMissionWeights.Select(t => Localization.Get($"missiontype.{t.Item2}.name")));

                    AddPanelToTooltip().SetIcon("common_location_green").SetMultilineName(value).SetNameColor(Colors.AltGreen);
                }
            }
        }

        /// <summary>
        /// Whether this faction is the Proxy Corp department's proxy picks both the caption key
        /// suffix (".proxyname" or ".name") and the status label.
        /// </summary>
        public void BuildFactionTypeTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            var department = _state.Get<MagnumProgression>().GetDepartment<ProxyCorpDepartment>();
            var altKey = department.ProxyFactionId == faction.Id ? ".proxyname" : ".name";
            tooltip.SetCaption1(Localization.Get($"alliance.{faction.CurrentAlliance}{altKey}"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get($"alliance.{faction.CurrentAlliance}.subName"));
            AddPanelToTooltip().Initialize(ItemPropertyType.FactionType, Localization.Get($"factiontype.{faction.FactionType}.name"));
            var status = department.ProxyFactionId == faction.Id ? "ui.label.magnum_proxy" : "ui.label.independent";
            AddPanelToTooltip().Initialize(ItemPropertyType.FactionStatus, Localization.Get(status));
        }

        public void BuildFactionStationsTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.label.faction_assets"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get("ui.label.faction_assets_shortdesc"));

            // Header row with an empty value. The list of named stations follows on its own
            // multiline row.
            AddPanelToTooltip().Initialize(ItemPropertyType.Headquarters, string.Empty);

            Stations stations = _state.Get<Stations>();
            string stationList = string.Empty;
            int stationCount = 0;
            
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId == faction.Id)
                {
                    // Only stations flagged UncapturableByDefault are named, but every owned
                    // station is counted. Example: 3 owned stations, 1 of them uncapturable, gives
                    // one name in the list and a count of 3.
                    if (station.UncapturableByDefault)
                    {
                        string stationName = Localization.Get($"station.{station.Id}.name");
                        if (string.IsNullOrEmpty(stationList))
                        {
                            stationList = $"{stationName}";
                        }
                        else
                        {
                            stationList += $", {stationName}";
                        }
                    }

                    stationCount++;
                }
            }

            // Added even when no station qualified, in which case the row holds an empty white
            // string.
            AddPanelToTooltip().SetMultilineName(FormatHelper.WrapInColor(stationList, Colors.White));
            AddPanelToTooltip().Initialize(ItemPropertyType.FactionAssets, $"{stationCount}");
        }

        public void BuildFactionPowerTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.label.faction_power"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get("ui.label.faction_power_shortdesc"));

            AddPanelToTooltip().Initialize(ItemPropertyType.Power, $"{faction.Power}");
            // Last week's change is floored before printing. Example: 2.7 becomes 2 and -2.3
            // becomes -3.
            string powerDelta = FormatHelper.AddPlusPrefix(Mathf.FloorToInt(faction.PowerDelta.LastWeek));
            AddPanelToTooltip().Initialize(ItemPropertyType.PowerDelta, powerDelta + "/" + Localization.Get("ui.label.week_short"));
        }

        public void BuildFactionTechLevelTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.label.faction_techs"), _captionFirstLetterColor);

            tooltip.SetCaption2(Localization.Get("ui.label.faction_techs_shortdesc"));

            AddPanelToTooltip().SetIcon("common_technology").LocalizeName("tooltip.TechLevel").SetValue(faction.CurrentTechLevel);

            // At the global maximum tech level progress is fixed at 100% and no level record is
            // looked up.
            if (faction.CurrentTechLevel == Data.Global.MaxTechLevel)
            {
                AddPanelToTooltip().Initialize(ItemPropertyType.TechLevelProgress, "100%");
            }
            else
            {
                // The TryGetValue result is not checked. Progress is TechExp over
                // ExperienceToLevelUp, guarded so a zero threshold shows 0%. Example: 150 of 300
                // gives 0.5, shown as 50%.
                Data.TechLevels.TryGetValue(faction.CurrentTechLevel, out TechLevelRecord techLevelRecord);
                float progressValue = techLevelRecord.ExperienceToLevelUp > 0 ? faction.TechExp / techLevelRecord.ExperienceToLevelUp : 0;
                AddPanelToTooltip().Initialize(ItemPropertyType.TechLevelProgress, FormatHelper.To100Percent(progressValue));
            }

            string techExpDelta = FormatHelper.AddPlusPrefix(Mathf.FloorToInt(faction.TechExpDelta.LastWeek));
            AddPanelToTooltip().Initialize(ItemPropertyType.TechExpDelta, techExpDelta + "/" + Localization.Get("ui.label.week_short"));
        }

        public void BuildFactionReputationTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.label.faction_relations"), _captionFirstLetterColor);

            tooltip.SetCaption2(Localization.Get("ui.label.reputation_level"));

            string reputationValue = Mathf.RoundToInt(faction.PlayerReputation).ToString();
            TooltipProperty p = AddPanelToTooltip();
            p.Initialize(ItemPropertyType.Reputation, reputationValue, TooltipProperty.ComprasionType.None);
            if (faction.PlayerReputation < 0)
            {
                p.SetValueColor(Colors.LightRed);
                p.SetNameColor(Colors.LightRed);
            }

            // Highest tech level of items the faction will sell to the player, as computed by
            // FactionDrop from the faction's state.
            int accessTech = Data.FactionDrop.GetTechLevelLimit(faction);

            AddPanelToTooltip().Initialize(ItemPropertyType.AccessToTech, $"{accessTech} {Localization.Get("ui.label.level_short")}");
            AddPanelToTooltip().Initialize(ItemPropertyType.Missions, Localization.Get("ui.label.available"));

            // Barter is shown as unavailable, in light red, while reputation is below the global
            // exchange threshold. At or above the threshold it reads "available".
            if (faction.PlayerReputation < Data.Global.TradeMinReputationToExchange)
            {
                TooltipProperty barterProp = AddPanelToTooltip();
                barterProp.Initialize(ItemPropertyType.Barter, Localization.Get("ui.label.not_available"), TooltipProperty.ComprasionType.None);
                barterProp.SetValueColor(Colors.LightRed);
            }
            else
            {
                AddPanelToTooltip().Initialize(ItemPropertyType.Barter, Localization.Get("ui.label.available"));
            }

            AddPanelToTooltip().Initialize(ItemPropertyType.TradeVolume, faction.AllTimeTradingPoints.ToString());
            AddPanelToTooltip().Initialize(ItemPropertyType.Credit, faction.PlayerTradePoints.ToString());
        }

        /// <summary>
        /// Always shows the no-data block with the "no information" text. No faction data is read
        /// besides the captions.
        /// </summary>
        public void BuildFactionDiplomacyTooltip(Faction faction)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get("ui.label.faction_diplomacy"), _captionFirstLetterColor);

            tooltip.SetCaption2(Localization.Get("ui.label.faction_diplomacy_shortdesc"));

            _tooltip.AddContent(_noDataBlock.gameObject);
            _noDataBlock.SetText(Localization.Get("ui.label.no_information"));
            _noDataBlock.gameObject.SetActive(true);
        }

        /// <summary>
        /// Appends the falloff block to whatever tooltip is currently being built. It must follow a
        /// Build call, because the next BuildEmptyTooltip hides the block again.
        /// </summary>
        public void AddFalloff(int startRange, int range, float falloff)
        {
            _tooltip.AddContent(_falloffBlock.gameObject);
            _falloffBlock.gameObject.SetActive(true);

            _falloffBlock.Initialize(startRange, range, falloff);
        }

        public void BuildPainThresholdTooltip(PainThreshold painThreshold)
        {
            // Pain shock starts when the current level reaches the maximum. The same flag selects
            // the red tooltip theme and the content below.
            bool isRed = painThreshold.CurrentLevel >= painThreshold.MaxLevel;
            PropertiesTooltip tooltip = BuildEmptyTooltip(false, isRed);
            tooltip.SetCaption2(Localization.Get("ui.label.painlevel"));
            if (isRed)
            {
                tooltip.SetCaption1(Localization.Get("ui.painthreshold.painshock"), _captionFirstLetterRedColor);
                AddPanelToTooltip().SetIcon("common_action_points_red").LocalizeName("tooltip.ActionPoints").SetValue("-1").SetTextColor(Colors.LightRed);
            }
            else
            {
                tooltip.SetCaption1(Localization.Get("ui.painthreshold.normal"), _captionFirstLetterColor);
                AddPanelToTooltip().SetIcon("common_no_effects").LocalizeName("woundtype.noeffects").SetNameColor(Colors.AltGreen);
            }
        }

        public void BuildStarvationTooltip(StarvationEffect starvationEffect)
        {
            // Three cases by regeneration delta. Positive shows health regen per turn, zero shows
            // "no effects", and negative shows atrophy damage in red. Only the negative case turns
            // the tooltip red.
            int regenDelta = starvationEffect.CalcRegen();
            bool isRed = regenDelta < 0;
            PropertiesTooltip tooltip = BuildEmptyTooltip(false, isRed);
            tooltip.SetCaption2(Localization.Get("ui.label.satietylevel"));
            if (regenDelta > 0)
            {
                tooltip.SetCaption1(Localization.Get("ui.starvation.full"), _captionFirstLetterColor);
                AddPanelToTooltip().SetIcon("common_health_regen").LocalizeName("ui.effect.healthregen.caption").SetValue(FormatHelper.AddPlusPrefix(regenDelta) + FormatHelper.WrapInColor("/" + Localization.Get("ui.label.turns"), Colors.DarkYellow));
            }
            else
            {
                if (regenDelta == 0)
                {
                    tooltip.SetCaption1(Localization.Get("ui.starvation.normal"), _captionFirstLetterColor);
                    AddPanelToTooltip().SetIcon("common_no_effects").LocalizeName("woundtype.noeffects").SetNameColor(Colors.AltGreen);
                }
                else
                {
                    tooltip.SetCaption1(Localization.Get("ui.starvation.hungry"), _captionFirstLetterRedColor);
                    // The hunger row starts from the dot_dmg wound-effect template so it gets that
                    // record's format, then overrides icon, name and value. The value shows the
                    // negative delta with a red "/turns" suffix.
                    AddWoundEffectProperty("dot_dmg", 1.0f).SetIcon("effect_calories_red").LocalizeName("ui.healthmonitor.atrophy").SetNameColor(Colors.LightRed).SetValue($"{regenDelta}" + FormatHelper.WrapInColor("/" + Localization.Get("ui.label.turns"), Colors.Red));
                }
            }
        }

        public void BuildMovementStateTooltip(Mercenary mercenary, CreatureMovementState movementState, int actionPointsRemains)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption2(Localization.Get("ui.label.walkingtype"));

            // The StoneSkin effect fixes movement cost at 1 action point. Otherwise MoveSystem
            // gives the maximum for this movement state and creature.
            int actionPointsForMove = mercenary.CreatureData.EffectsController.HasAnyEffect<StoneSkin>() ? 1 : MoveSystem.GetMaxActionPoints(movementState, mercenary.CreatureData);
            int calsPerAction = MoveSystem.GetCaloriesPerAction(movementState, mercenary.CreatureData);

            // Right caption reads "remaining/total". Only the remaining count is coloured with the
            // caption colour.
            tooltip.SetCaption1Right($"{FormatHelper.WrapInColor(actionPointsRemains.ToString(), _captionFirstLetterColor)}/{actionPointsForMove}");

            switch (movementState)
            {
                case CreatureMovementState.Normal:
                    tooltip.SetCaption1(Localization.Get("ui.movementtype.normal"), _captionFirstLetterColor);
                    break;
                case CreatureMovementState.Run:
                    tooltip.SetCaption1(Localization.Get("ui.movementtype.run"), _captionFirstLetterColor);
                    break;
                case CreatureMovementState.Slow:
                    tooltip.SetCaption1(Localization.Get("ui.movementtype.slow"), _captionFirstLetterColor);
                    break;
            }

            AddPanelToTooltip().SetIcon("common_action_points").LocalizeName("tooltip.ActionPoints").SetValue($"{actionPointsForMove}");
            AddPanelToTooltip().SetIcon("common_food").LocalizeName("tooltip.SatietyDrain").SetValue(FormatHelper.WrapInCal(calsPerAction, false) + FormatHelper.WrapInColor("/" + Localization.Get("ui.label.actionpoints_short"), Colors.DarkYellow));

            if (movementState == CreatureMovementState.Run)
            {
                // Running accuracy is 1 minus the global run debuff scaled by the creature's
                // sprint debuff multiplier. Example: 0.5 times 0.8 gives 0.4, so the row shows
                // 60%.
                float fullAccPenaltyNorm = 1 - Data.Global.RunAccuracyDebuff * mercenary.CreatureData.GetSprintAccDebuffMult();

                AddPanelToTooltip().SetIcon("common_accuracy_red").LocalizeName("tooltip.OverallAccuracy").SetValue(FormatHelper.To100Percent(fullAccPenaltyNorm)).SetTextColor(Colors.LightRed);
                AddPanelToTooltip().SetIcon("common_hand_red").LocalizeName("tooltip.InventoryAndActionsForbidden").SetNameColor(Colors.LightRed);
            }

            if (movementState == CreatureMovementState.Normal)
            {
                AddPanelToTooltip().SetIcon("common_ear_yellow").LocalizeName("tooltip.NoticeHiddenEnemies").SetNameColor(Colors.Yellow);
                AddPanelToTooltip().SetIcon("common_hand_yellow").LocalizeName("tooltip.InventoryAndActionsFree").SetNameColor(Colors.Yellow);
            }
        }

        /// <summary>
        /// Convenience overload. It looks up the record of a live perk and passes that perk's
        /// current experience.
        /// </summary>
        public void BuildPerkTooltip(Perk perk, Mercenary mercenary, PerkTooltipMode perkTooltipMode = PerkTooltipMode.Normal)
        {
            BuildPerkTooltip(Data.Perks.GetRecord(perk.PerkId), mercenary, perkTooltipMode, perk.CurrentExp);
        }

        public void BuildPerkTooltip(PerkRecord perkRecord, Mercenary mercenary = null, PerkTooltipMode perkTooltipMode = PerkTooltipMode.Normal, int currentExp = 0)
        {
            // Splits the perk id into a numeric grade, the id without its grade part and the grade
            // text. Names and localization keys use the grade-free id.
            ParseHelper.GetGradeByPerkId(perkRecord.Id, out int gradeInt, out string nonGradePerkId, out string gradeStr);

            PropertiesTooltip tooltip = BuildEmptyTooltip(true);
            tooltip.SetCaption1(Localization.Get("perk." + nonGradePerkId + ".name"), _captionFirstLetterColor);

            bool tooltipIsHieroglyphic = Singleton<Localization>.Instance.IsHieroglyphic;
            // Hieroglyphic languages get a single newline between description sections and others
            // get a blank line. Lines inside a section always use one newline.
            string breakline = tooltipIsHieroglyphic ? Environment.NewLine : $@"{Environment.NewLine}{Environment.NewLine}";
            string solidBreakline = Environment.NewLine;

            string usableLimitsText = GeneratePerkUsableLimits(perkRecord);
            bool hasUsableLimits = !string.IsNullOrEmpty(usableLimitsText);

            string desc = string.Empty;

            switch (perkRecord.PerkType)
            {
                case PerkType.Talent:
                case PerkType.Rank:
                    tooltip.SetCaption2(Localization.Get($"perk.type_{perkRecord.PerkType}"));
                    break;
                case PerkType.Ultimate:
                    tooltip.SetCaption2(Localization.Get("perk." + nonGradePerkId + ".subName"));
                    break;
                // Active implants show only cooldown and description and return early. The exp
                // block and perk parameters are skipped, and the exp block stays hidden because
                // BuildEmptyTooltip already deactivated it.
                case PerkType.ActiveImplant:
                    tooltip.SetCaption1(Localization.Get("perk." + nonGradePerkId + ".name"), _captionFirstLetterColor);
                    tooltip.SetCaption2(Localization.Get($"perk.type_{perkRecord.PerkType}"));
                    PerkParameter cooldown = perkRecord.Get("ICooldown");
                    string cooldownData = string.Format("{0} {1}", cooldown.IntVal, Localization.Get("ui.label.turns"));
                    AddPanelToTooltip().SetIcon("common_time").LocalizeName("tooltip.Restoration").SetValue(cooldownData);
                    string perkDesc = FormatHelper.GetPerkDesc(perkRecord.Id);
                    AddPanelToTooltip().SetMultilineName(perkDesc).SetNameColor(Colors.DarkYellow);
                    return;
                default:
                    tooltip.SetCaption2(Localization.Get($"perk.type_{perkRecord.PerkType}") + " / " + FormatHelper.FirstLetterToUpperCase(Localization.Get("perk.grade_" + gradeStr)));
                    break;
            }

            int maxExpToLevelUp = PerkSystem.GetMaxExpToLevel(perkRecord, _state.Get<Difficulty>());
            // Progress info starts enabled unless the mode says otherwise, then the perk type and
            // rank rules below can switch it off. When it survives, the exp block and experience
            // gain text are shown.
            bool isPerkInProgress = perkTooltipMode != PerkTooltipMode.NoProgressionInfo;

            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            if (perkRecord.PerkType == PerkType.Talent || perkRecord.PerkType == PerkType.Ultimate)
            {
                isPerkInProgress = false;
            }
            // Rank perks level only through the battle-experience department. Without it a
            // "requires department" note replaces progress.
            if (perkRecord.PerkType == PerkType.Rank)
            {
                if (magnumProgression.HasBattleExpCondDepartment)
                {
                    var rankLimit = (int)magnumProgression.BattleExpCondRankLimit;
                    var expPerLevelUp = (int)magnumProgression.BattleExpCondKillCountToUpgrade;
                    // The department adds its kill count to the experience needed, with a floor of
                    // 1. Example: base 10 plus 5 gives 15.
                    maxExpToLevelUp = Mathf.Max(maxExpToLevelUp + expPerLevelUp, 1);
                    // At the department's rank cap, full experience shows the "limit reached"
                    // note. Example: rank limit 2 means grade 3 with 15 of 15 experience triggers
                    // it. Below the cap, full experience with a next rank shows "level up after
                    // raid" instead. In both cases, and at the last rank, the bar is hidden.
                    if (gradeInt == rankLimit + 1 && currentExp >= maxExpToLevelUp)
                    {
                        AddPanelToTooltip().SetMultilineName(Localization.Get("ui.label.rank_levelup_limit_reached")).SetNameColor(Colors.DarkYellow);
                        isPerkInProgress = false;
                    }
                    else if (currentExp >= maxExpToLevelUp && !string.IsNullOrEmpty(perkRecord.NextPerkId))
                    {
                        AddPanelToTooltip().SetMultilineName(Localization.Get("ui.label.rank_levelup_after_raid")).SetNameColor(Colors.DarkYellow);
                        isPerkInProgress = false;
                    }
                    else if (string.IsNullOrEmpty(perkRecord.NextPerkId))
                    {
                        isPerkInProgress = false;
                    }
                }
                else
                {
                    isPerkInProgress = false;
                    AddPanelToTooltip().SetMultilineName(Localization.Get("ui.label.require_battle_cond")).SetNameColor(Colors.DarkYellow);
                }
            }
            else
            {
                // Non-rank perks show progress only while a next perk exists. A final grade never
                // shows the bar.
                if (string.IsNullOrEmpty(perkRecord.NextPerkId))
                {
                    isPerkInProgress = false;
                }
            }

            // The exp block is attached only when shown, but its active state is set either way,
            // so the block is reliably hidden for perks without progress.
            if (isPerkInProgress)
            {
                _tooltip.AddContent(_expBlock.gameObject);
                _expBlock.Initialize(perkRecord.NextPerkId, currentExp, maxExpToLevelUp, gradeInt);
            }
            _expBlock.gameObject.SetActive(isPerkInProgress);

            AddPerkParameters(perkRecord.Parameters);

            if (perkRecord.PerkType == PerkType.Ultimate)
            {
                string buffsText = FormatHelper.GetUltimateBuffsText(Localization.Get($"perk.{perkRecord.Id}.buffs"), Data.Perks.GetRecord(perkRecord.Id), false);

                AddPanelToTooltip().SetIcon("common_plus").SetMultilineName(buffsText);

                string debuffsText = FormatHelper.GetUltimateDebuffsText(Localization.Get($"perk.{perkRecord.Id}.debuffs"), Data.Perks.GetRecord(perkRecord.Id));

                AddPanelToTooltip().SetIcon("common_minus").SetMultilineName(debuffsText).SetNameColor(Colors.LightRed);

                int eccolapsePenalty = perkRecord.Get("IQuasiLevel").IntVal;
                int ultCooldown = perkRecord.Get("ICooldown").IntVal;

                // Ultimate cooldown and Qmorphos level penalty are scaled by the mercenary's
                // multipliers and rounded, which requires a non-null mercenary for Ultimate perks.
                // Example: cooldown 12 times 0.75 gives 9.
                ultCooldown = Mathf.RoundToInt(ultCooldown * mercenary.CreatureData.GetQmorphCooldownMult());
                eccolapsePenalty = Mathf.RoundToInt(eccolapsePenalty * mercenary.CreatureData.GetQmorphLevelPenaltyMult());

                AddPanelToTooltip().SetIcon("common_qmorphos").LocalizeName("tooltip.Qmorphos").SetValue(FormatHelper.AddPlusPrefix(eccolapsePenalty));
                AddPanelToTooltip().SetIcon("common_time").LocalizeName("tooltip.ReloadDuration").SetValue(ultCooldown.ToString());
            }

            if (perkRecord.PerkType == PerkType.Trigger)
            {
                PerkParameter cooldown = perkRecord.Get("ICooldown");

                int fullAddedHungerPoints = perkRecord.Get("IActivation").IntVal;

                if (mercenary != null)
                {
                    // Hunger cost scales with the mercenary's starvation multiplier and is floored
                    // at 1 before rounding. Example: 4 times 0.3 gives 1.2, which becomes 1, and 1
                    // times 0.2 is raised to 1. Without a mercenary the raw activation value is
                    // shown.
                    fullAddedHungerPoints = Mathf.RoundToInt(Mathf.Max(fullAddedHungerPoints * mercenary.CreatureData.GetStarvMult(), 1));
                }

                string hungerPointsStr = FormatHelper.WrapInColor($"{fullAddedHungerPoints}", _perkDescSolidColor);

                // The modified cooldown comes from PerkSystem only when a mercenary is known.
                // Otherwise the record's cooldown is shown.
                int resultCooldown = mercenary != null ? PerkSystem.GetPerkModifiedCooldown(mercenary.CreatureData, cooldown.IntVal) : cooldown.IntVal;

                string hungerActivation = FormatHelper.SafeFormat(Localization.Get("perk.TriggerHungerActivation"), hungerPointsStr);
                string payloadCooldown = FormatHelper.SafeFormat(Localization.Get("perk.TriggerCooldown"), FormatHelper.WrapInColor($"{resultCooldown}", _perkDescSolidColor));

                string triggerUsageActionDesc = Localization.Get($"perk.levelUpTrigger_{perkRecord.LevelUpActionType}");

                // Trigger descriptions are built as the action line, a section break, then
                // one-line entries. The experience gain line is included only while progress is
                // shown, and the weapon limits line only when the perk has any.
                if (isPerkInProgress)
                {
                    int modifiedExpGain = mercenary != null ? PerkSystem.GetModifiedExpGained(mercenary, perkRecord.ExpPointsPerAction) : perkRecord.ExpPointsPerAction;

                    string expGainDesc = FormatHelper.SafeFormat(Localization.Get("perk.TriggerHungerCost"), FormatHelper.WrapInColor($"{modifiedExpGain}", _perkDescSolidColor));

                    if (hasUsableLimits)
                    {
                        desc = triggerUsageActionDesc + breakline + expGainDesc + solidBreakline + hungerActivation + solidBreakline + payloadCooldown + solidBreakline + usableLimitsText;
                    }
                    else
                    {
                        desc = triggerUsageActionDesc + breakline + expGainDesc + solidBreakline + hungerActivation + solidBreakline + payloadCooldown;
                    }

                    // In hieroglyphic languages the description row gets a line spacing of 30
                    // through SetNameLineSpacing.
                    AddPanelToTooltip().SetMultilineName(desc).SetNameColor(Colors.DarkYellow).If(tooltipIsHieroglyphic, p => p.SetNameLineSpacing(30));
                }
                else
                {
                    desc = triggerUsageActionDesc + breakline + hungerActivation + solidBreakline + payloadCooldown;

                    AddPanelToTooltip().SetMultilineName(desc).SetNameColor(Colors.DarkYellow).If(tooltipIsHieroglyphic, p => p.SetNameLineSpacing(30));
                }
            }
            else if (isPerkInProgress)
            {
                int modifiedExpGain = mercenary != null ? PerkSystem.GetModifiedExpGained(mercenary, perkRecord.ExpPointsPerAction) : perkRecord.ExpPointsPerAction;
                string implantUsageActionDesc = FormatHelper.SafeFormat(Localization.Get($"perk.levelUpPassive_{perkRecord.LevelUpActionType}"), FormatHelper.WrapInColor($"{modifiedExpGain}", _perkDescSolidColor));
                if (hasUsableLimits)
                {
                    desc = implantUsageActionDesc + breakline + usableLimitsText;
                }
                else
                {
                    desc = implantUsageActionDesc ?? "";
                }

                AddPanelToTooltip().SetMultilineName(desc).SetNameColor(Colors.DarkYellow);
            }
            else
            {
                // Without progress and for non-trigger perks, the description row appears only
                // when weapon limits exist, so many perks end with just their parameter rows.
                if (hasUsableLimits)
                {
                    desc = usableLimitsText;
                    AddPanelToTooltip().SetMultilineName(desc).SetNameColor(Colors.DarkYellow);
                }
            }
        }

        public void BuildMagnumPerkTooltip(MagnumPerkRecord record, bool isPerkPurchased, bool showStatus, bool showDefaultValues)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get($"mgperk.{record.Id}.name"), _captionFirstLetterColor);
            tooltip.SetCaption2(Localization.Get($"mgperk.{record.Id}.subName"));

            string desc = string.Empty;

            _spaceshipModifiersCache.Clear();
            _spaceshipParametersCache.Clear();

            // Department modifiers contribute a description and pull in, without duplicates, every
            // parameter touched by magnum perks whose DepartmentId equals this record's id. All
            // other modifiers are shown directly afterwards.
            foreach (MagnumParameterModifier modifier in record.Modifiers)
            {
                switch (modifier.Parameter)
                {
                    case MagnumParameter.NewsAnalyticsDepartment:
                    case MagnumParameter.HyperWaveScannerDepartment:
                    case MagnumParameter.WeaponStationDepartment:
                    case MagnumParameter.ArmorStationDepartment:
                    case MagnumParameter.ProdlineDepartment:
                    case MagnumParameter.PurgeBrigadeDepartment:
                    case MagnumParameter.StoreConstructorDepartment:
                    case MagnumParameter.MemdefragDepartment:
                    case MagnumParameter.MorphanalDepartment:
                    case MagnumParameter.BramengineDepartment:
                    case MagnumParameter.AutonomCapsuleDepartment:
                    case MagnumParameter.CargoShuttleDepartment:
                    case MagnumParameter.TradeShuttleDepartment:
                    case MagnumParameter.GenomeEditorDepartment:
                    case MagnumParameter.TrainingCenterDepartment:
                    case MagnumParameter.BattleExpCondDepartment:
                    case MagnumParameter.ProxyCorpDepartment:
                    case MagnumParameter.AugmentStationDepartment:
                        // When a record has several department modifiers, only the last one's
                        // description survives, because each one overwrites desc.
                        desc = Localization.Get($"ui.mgmodifier.{modifier.Parameter}.desc");
                        foreach (MagnumPerkRecord m in Data.MagnumPerks.Records)
                        {
                            if (m.DepartmentId == record.Id)
                            {
                                foreach (MagnumParameterModifier mm in m.Modifiers)
                                {
                                    if (!_spaceshipParametersCache.Contains(mm.Parameter))
                                    {
                                        _spaceshipParametersCache.Add(mm.Parameter);
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        _spaceshipModifiersCache.Add(modifier);
                        break;
                }
            }

            if (!string.IsNullOrEmpty(desc))
            {
                AddPanelToTooltip().SetMultilineName(desc).SetNameColor(Colors.AltGreen);
            }

            if (showStatus)
            {
                AddMagnumPerkStatus(isPerkPurchased, record);
            }

            MagnumProgression spaceship = MagnumSpaceship;

            foreach (MagnumParameter parameter in _spaceshipParametersCache)
            {
                float finalValue = 0f;

                // Department parameters show either the data default values or the current
                // spaceship's modified values. Values within Mathf.Epsilon of zero are skipped.
                if (showDefaultValues)
                {
                    Data.MagnumDefaultValues.TryGetValue(parameter, out finalValue);
                }
                else
                {
                    finalValue = spaceship.ModifyWithParameter(parameter);
                }

                if (Mathf.Abs(finalValue) > Mathf.Epsilon)
                {
                    // Wrapped with OperationType.None so AddMagnumPerkProperty formats the total
                    // without a plus or minus sign.
                    AddMagnumPerkProperty(new MagnumParameterModifier(parameter, OperationType.None, finalValue));
                }
            }

            foreach (MagnumParameterModifier modifier in _spaceshipModifiersCache)
            {
                AddMagnumPerkProperty(modifier);
            }

            // For unpurchased perks grid 0 shows each distinct price item once, with how many the
            // player has and how many the price needs. Example: a price of [a, a, b] gives icon a
            // needing 2 and icon b needing 1.
            if (!isPerkPurchased)
            {
                StartItemIconsBlock(0);
                _strCache.Clear();
                foreach (string itemId in record.UpgradePrice)
                {
                    if (!_strCache.Contains(itemId))
                    {
                        _strCache.Add(itemId);
                        // Availability counts the item across the mercenaries and the magnum
                        // cargo. AddItemIconWithQuantity turns the icon red when that is below the
                        // required count.
                        int count = ItemInteractionSystem.Count(_state.Get<Mercenaries>(), MagnumCargo, itemId);
                        AddItemIconWithQuantity(0, itemId, count, record.UpgradePrice.Count(s => s == itemId));
                    }
                }
                EndItemIconsBlock(0);
            }
        }

        private void AddMagnumPerkStatus(bool isPerkPurchased, MagnumPerkRecord record)
        {
            if (isPerkPurchased)
            {
                string description = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.installed"));
                AddPanelToTooltip().Initialize(ItemPropertyType.MagnumPerkStatus, description);
            }
            else
            {
                // Not purchased splits into "available" or a light-red "blocked", decided by
                // CanUpgradePerk on the spaceship progression.
                if (MagnumSpaceship.CanUpgradePerk(record.Id, true))
                {
                    string description = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.available"));
                    AddPanelToTooltip().Initialize(ItemPropertyType.MagnumPerkStatus, description);
                }
                else
                {
                    string description = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.label.blocked"));
                    TooltipProperty p = AddPanelToTooltip();
                    p.Initialize(ItemPropertyType.MagnumPerkStatus, description);
                    p.SetValueColor(Colors.LightRed);
                }
            }
        }

        /// <summary>
        /// Builds one "name: value" row. The parameter picks the value style (raw, percent, or raw
        /// with an hours, points, floor, row, slot or kills suffix), and the operation type picks
        /// the sign. None and unlisted parameters leave the value empty.
        /// </summary>
        private void AddMagnumPerkProperty(MagnumParameterModifier modifier)
        {
            string ParameterToRawValue()
            {
                switch (modifier.OperationType)
                {
                    case OperationType.Add:
                        // Values are rounded to whole numbers. Example: Add with 4.6 prints "+5".
                        // Subtract prints a leading minus before the rounded value, and None
                        // prints it bare.
                        return $"+{Mathf.RoundToInt(modifier.Value)}";
                    case OperationType.Subtract:
                        return $"-{Mathf.RoundToInt(modifier.Value)}";
                    default:
                        return $"{Mathf.RoundToInt(modifier.Value)}";
                }
            }

            string ParameterToPercentValue()
            {
                switch (modifier.OperationType)
                {
                    case OperationType.Add:
                        return FormatHelper.To100Percent(modifier.Value, true);
                    case OperationType.Subtract:
                        // Percent form. Add uses To100Percent's sign flag, Subtract prepends "-",
                        // and None shows the plain percentage.
                        return "-" + FormatHelper.To100Percent(modifier.Value);
                    default:
                        return FormatHelper.To100Percent(modifier.Value);
                }
            }

            string paramKey = Localization.Get($"ui.mgmodifier.{modifier.Parameter}");
            string paramValue = string.Empty;
            switch (modifier.Parameter)
            {
                case MagnumParameter.None:
                    break;
                case MagnumParameter.NDSkillChargeBonus:
                case MagnumParameter.HWSCItemLevelDropBonus:
                case MagnumParameter.WPSTUpgradeWeaponCostReduce:
                case MagnumParameter.WPSTUpgradeMoreWeapon:
                case MagnumParameter.WPSTAdditGradeUpgrade:
                case MagnumParameter.ARMSTUpgradeMoreArmors:
                case MagnumParameter.ARMSTUpgradeArmorCostReduce:
                case MagnumParameter.ARMSTAdditGrade:
                case MagnumParameter.PRLNItemSlotCount:
                case MagnumParameter.PRLNQueueSlotCount:
                case MagnumParameter.PUBGBonusResources:
                case MagnumParameter.PUBGBonusFoodMeds:
                case MagnumParameter.PUBGBonusAmmoGrenades:
                case MagnumParameter.PUBGBonusArmorWeapons:
                case MagnumParameter.STCONMoreCompsOnDisassembly:
                case MagnumParameter.STCONAdditMDCompOnDisassembly:
                case MagnumParameter.MEMDFfClassesToModify:
                case MagnumParameter.MEMDFPerkCountToSwitch:
                case MagnumParameter.MORANIPactsToModify:
                case MagnumParameter.MORANIPactAdditProp:
                case MagnumParameter.BRENGTimeLimit:
                case MagnumParameter.BRENGPortalRadius:
                case MagnumParameter.AUCAPChargesCount:
                case MagnumParameter.GNEDOperatorsToUpgrade:
                case MagnumParameter.TRCNOperatorsCountLimit:
                case MagnumParameter.TRCNPerkUpgradeLevel:
                case MagnumParameter.BTEXCRankUpgradeLimit:
                    paramValue = ParameterToRawValue();
                    break;
                case MagnumParameter.WPSTMaxLevelLimit:
                case MagnumParameter.ARMSTMaxLevelLimit:
                case MagnumParameter.PRCOStationProduceSpeedPercent:
                case MagnumParameter.PRCOPostMissionBonusMult:
                case MagnumParameter.AGSTImplantGainChanceOnAmp:
                    paramValue = ParameterToPercentValue();
                    break;
                case MagnumParameter.NDCooldownTimeReduce:
                case MagnumParameter.WPSTWeaponUpgradeSpeed:
                case MagnumParameter.ARMSTUpgradeSpeed:
                case MagnumParameter.PRLNProduceSpeed:
                case MagnumParameter.STCONDisassemblyItemsSpeed:
                case MagnumParameter.MEMDFClassUpgradeSpeed:
                case MagnumParameter.MORANIPactUpgradeSpeed:
                case MagnumParameter.BRENGCooldownDuration:
                case MagnumParameter.AUCAPCapsuleRestoreSpeed:
                case MagnumParameter.TRDSHShuttleMoveSpeed:
                case MagnumParameter.TRDSHShuttleRestoreSpeed:
                case MagnumParameter.GNEDOperatorUpgradeSpeed:
                    paramValue = ParameterToRawValue() + Localization.Get("ui.label.hour_short").ToLower();
                    break;
                case MagnumParameter.NDRewardPointPerFloor:
                case MagnumParameter.NDReputationBonus:
                case MagnumParameter.HWSCEnemyFloorBonus:
                case MagnumParameter.HWSCItemDropScanFloorBonus:
                case MagnumParameter.TRDSHValueOfShuttleItems:
                    paramValue = ParameterToRawValue() + " " + Localization.Get("ui.label.points_short").ToLower();
                    break;
                case MagnumParameter.HWSCScanFloorBonus:
                case MagnumParameter.BRENGStartStage:
                    paramValue = ParameterToRawValue() + " " + Localization.Get("ui.label.floor").ToLower();
                    break;
                case MagnumParameter.CGSHSTShuttleInventorySize:
                    paramValue = ParameterToRawValue() + " " + Localization.Get("ui.label.row").ToLower();
                    break;
                case MagnumParameter.AUCAPCapsuleInventorySize:
                    paramValue = ParameterToRawValue() + " " + Localization.Get("ui.label.slot").ToLower();
                    break;
                case MagnumParameter.BTEXCKillCountToUpgrade:
                    paramValue = ParameterToRawValue() + " " + Localization.Get("ui.label.kills").ToLower();
                    break;
            }

            // Uses the five-argument Initialize that takes a ready name string, instead of the
            // property type's own label, so every magnum parameter shares the MagnumPerkStatus row
            // type.
            AddPanelToTooltip().Initialize(ItemPropertyType.MagnumPerkStatus, paramKey, paramValue, TooltipProperty.ComprasionType.None, true);
        }

        public void BuildMutationEffectTooltip(MutatedToQuasimorph mutatedEffect)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();

            // Reads the ultimate perk from _currentMercenary, so SetCurrentMercenary must have
            // been called with the mutated mercenary before this builder runs.
            string ultimatePerkId = _currentMercenary.CreatureData.UltimatePerk.PerkId;
            tooltip.SetCaption1(Localization.Get("perk." + ultimatePerkId + ".name"), Colors.White);
            tooltip.SetCaption2(Localization.Get("perk." + ultimatePerkId + ".subName"));

            AddPanelToTooltip().SetIcon("common_qmorphos").LocalizeName("tooltip.InBaronState");
            AddPanelToTooltip().SetMultilineName(Localization.Get("ui.effect.mutation.desc")).SetNameColor(Colors.DarkYellow);
        }

        public void BuildStatusEffectTooltip(StatusEffect statusEffect)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip(false, true);
            tooltip.SetCaption1(Localization.Get("ui.effect." + statusEffect.StatusEffectId + ".caption"), FirstLetterRedColor);
            tooltip.SetCaption2(Localization.Get("ui.label.status_effect"));

            // Each sub-wound id is resolved on the status effect and shown with its display value.
            // A status with no sub-wounds gets a green "no negative effects" row instead.
            if (statusEffect.SubWounds.Count > 0)
            {
                foreach (int effId in statusEffect.SubWounds)
                {
                    WoundEffect effect = statusEffect.GetWoundEffect(effId);
                    AddWoundEffectProperty(effect.EffectId, effect.ViewValue);
                }
            }
            else
            {
                AddPanelToTooltip().SetIcon("common_no_effects").LocalizeName("woundtype.nonegativeeffects").SetNameColor(Colors.AltGreen);
            }

            // Addictions, whose renewal type is Reset, replace the "status effect" second caption
            // set above with the "addiction" label.
            if (statusEffect.RenewalType == StatusEffectRenewalType.Reset)
            {
                tooltip.SetCaption2(Localization.Get("ui.label.addiction"));
            }

            AddPanelToTooltip().SetMultilineName(Localization.Get("ui.effect." + statusEffect.StatusEffectId + ".desc")).SetNameColor(Colors.DarkYellow);
        }

        public void BuildBodyPartWoundTooltip(BodyPartWound bodyPartWound, EffectsController effectsController)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip(false, true);

            tooltip.SetCaption1(bodyPartWound.IsAmputation ? Localization.Get("woundtype.amputated") : Localization.Get("woundtype." + bodyPartWound.DmgType), FirstLetterRedColor);
            tooltip.SetCaption2(Localization.Get("ui.label.wound"));

            // Amputations are summarised with other amputations. Regular wounds are summarised
            // with the other regular and minor wounds of the same damage type across the whole
            // creature.
            WoundSystem.GetAllWoundsFilter filter = bodyPartWound.IsAmputation ? WoundSystem.GetAllWoundsFilter.OnlyAmputations : WoundSystem.GetAllWoundsFilter.OnlyRegularWoundsWithMinor;
            List<BodyPartWound> allWoundsByDmgType = WoundSystem.GetAllWoundsByDmgType(bodyPartWound.DmgType, filter, effectsController);

            string slotNature = Data.WoundSlots.GetRecord(bodyPartWound.WoundSlotId).NatureType;

            bool anyMinor = allWoundsByDmgType.Any(w => w.IsMinor);
            bool anyNormal = allWoundsByDmgType.Any(w => !w.IsMinor);

            // Fixated and unfixated normal wounds get separate headers, each with a count.
            // Example: two fixated and one unfixated cut give a yellow "x2" header and a red
            // header with no count.
            int count = allWoundsByDmgType.Count(w => w.IsFixated && !w.IsMinor);
            if (count > 0)
            {
                AddWoundHeaderProperty(bodyPartWound.IsAmputation ? WoundCategory.Amputation : WoundCategory.Normal, slotNature, bodyPartWound.DmgType, count, true);
            }

            count = allWoundsByDmgType.Count(w => !w.IsFixated && !w.IsMinor);
            if (count > 0)
            {
                AddWoundHeaderProperty(bodyPartWound.IsAmputation ? WoundCategory.Amputation : WoundCategory.Normal, slotNature, bodyPartWound.DmgType, count, false);
            }

            // Minor wounds are described only when no normal wound of this type exists. Then the
            // first minor wound's header and its own sub-effects are shown.
            if (anyMinor && !anyNormal)
            {
                BodyPartWound minorWound = allWoundsByDmgType.First(w => w.IsMinor);
                AddWoundHeaderProperty(WoundCategory.Minor, slotNature, bodyPartWound.DmgType, 1, minorWound.IsFixated);
                foreach (int subWoundId in minorWound.SubWounds)
                {
                    WoundEffect effect = effectsController.First<WoundEffect>(subWoundId);
                    if (effect != null)
                    {
                        AddWoundEffectProperty(effect.EffectId, effect.ViewValue);
                    }
                }
            }

            // Fixable effects of every unfixated wound are summed by effect id into one row each.
            // Example: two wounds each with a fixable effect of 2 give a single row showing 4.
            _strFloatCache.Clear();
            foreach (BodyPartWound wound in allWoundsByDmgType)
            {
                if (!wound.IsFixated)
                {
                    foreach (WoundEffect subWound in wound.GetFixableWoundEffects())
                    {
                        if (_strFloatCache.ContainsKey(subWound.EffectId))
                        {
                            _strFloatCache[subWound.EffectId] += subWound.ViewValue;
                        }
                        else
                        {
                            _strFloatCache.Add(subWound.EffectId, subWound.ViewValue);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, float> effect in _strFloatCache)
            {
                AddWoundEffectProperty(effect.Key, effect.Value);
            }
        }

        public void BuildWoundTooltip(string woundSlotId, List<BodyPartWound> wounds, List<ImplicitAugEffect> implicitAugEffects, EffectsController effectsController, int maxSockets, List<string> installedImplants)
        {
            // Returns before BuildEmptyTooltip when any wound in the slot is completely gone, so
            // the panel keeps whatever it showed before this call.
            if (wounds.Any(wound => wound.IsCompletelyGone))
            {
                return;
            }

            _attachedEffectsIds.Clear();

            // Any wound in the slot turns the tooltip red, minor ones included.
            bool red = wounds.Count > 0;

            PropertiesTooltip tooltip = BuildEmptyTooltip(false, red);
            tooltip.SetCaption1(Localization.Get($"woundslot.{woundSlotId}.name"), red ? _captionFirstLetterRedColor : _captionFirstLetterColor);

            WoundSlotRecord woundSlotRecord = Data.WoundSlots.GetRecord(woundSlotId);

            string nature = woundSlotRecord.NatureType;

            bool noImplicitEffects = woundSlotRecord.ImplicitBonusEffects.Count == 0 && woundSlotRecord.ImplicitPenaltyEffects.Count == 0;
            bool noImplants = installedImplants.Count == 0;

            // True for a slot with no wounds or only minor wounds. Implicit augment bonuses are
            // collected only in that case, while penalties are collected always.
            bool onlyMinor = !wounds.Any() || wounds.All(wound => wound.IsMinor);
            bool anyNormal = wounds.Any(w => !(w.WoundCategory == WoundCategory.Minor));

            // With no implicit augment effects on the slot and no installed implants, the effects
            // block is skipped. The green "no effects" row then appears only when the slot also
            // has no wounds.
            if (noImplicitEffects && noImplants)
            {
                if (wounds.Count == 0)
                {
                    AddPanelToTooltip().SetIcon("common_no_effects").LocalizeName("woundtype.noeffects").SetNameColor(Colors.AltGreen);
                }
            }
            else
            {
                // Pooled dictionaries from Unity's CollectionPool. They are released after
                // AddEffectsBlock, which only reads them and copies what it needs.
                var bonusImplicitEffects = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();
                var penaltyImplicitEffects = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();

                foreach (ImplicitAugEffect effect in implicitAugEffects)
                {
                    if (onlyMinor)
                    {
                        foreach (int bonusEffectId in effect.BonusEffects)
                        {
                            WoundEffect bonusEffect = effectsController.First<WoundEffect>(bonusEffectId);
                            // IsValidEffect is a local function declared further down, which C#
                            // allows to be called earlier in the method. It drops missing effects
                            // and max-health effects with a zero penalty. Repeated ids add their
                            // values together.
                            if (IsValidEffect(bonusEffect) && !bonusImplicitEffects.TryAdd(bonusEffect.EffectId, bonusEffect.ViewValue))
                            {
                                bonusImplicitEffects[bonusEffect.EffectId] += bonusEffect.ViewValue;
                            }
                        }
                    }

                    foreach (int penaltyEffectId in effect.PenaltyEffects)
                    {
                        WoundEffect penaltyEffect = effectsController.First<WoundEffect>(penaltyEffectId);
                        if (IsValidEffect(penaltyEffect) && !penaltyImplicitEffects.TryAdd(penaltyEffect.EffectId, penaltyEffect.ViewValue))
                        {
                            penaltyImplicitEffects[penaltyEffect.EffectId] += penaltyEffect.ViewValue;
                        }
                    }
                }

                AddEffectsBlock(bonusImplicitEffects, penaltyImplicitEffects, false, false);

                CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(bonusImplicitEffects);
                CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(penaltyImplicitEffects);
            }

            if (maxSockets > 0)
            {
                AddPanelToTooltip().SetIcon("common_implant_sockets").LocalizeName("tooltip.ImplantSockets").SetNameColor(Colors.AltGreen).SetValue($"{installedImplants.Count}{FormatHelper.WrapInColor("/" + maxSockets, Colors.DarkYellow)}");
            }

            var woundsCache = CollectionPool<List<string>, string>.Get();

            // Adds one header per distinct damage type that has wounds of the given category and
            // fixation state. woundsCache must be filled before the calls below and is released
            // right after them.
            void AddHeaders(WoundCategory category, bool isFixated)
            {
                foreach (var dmgType in woundsCache)
                {
                    int count = wounds.Count(w => w.DmgType == dmgType && w.IsFixated == isFixated && w.WoundCategory == category);
                    if (count > 0)
                    {
                        AddWoundHeaderProperty(category, nature, dmgType, count, isFixated);
                    }
                }
            }

            bool IsValidEffect(BaseEffect effect)
            {
                if (effect ==  null)
                {
                    return false;
                }
                
                if (effect is WoundEffectMaxHealth healthEffect && healthEffect.MaxHealthPenalty == 0)
                {
                    return false;
                }

                return true;
            }
            
            foreach (BodyPartWound wound in wounds)
            {
                if (!woundsCache.Contains(wound.DmgType))
                {
                    woundsCache.Add(wound.DmgType);
                }
            }

            // Header order is fixated normal, fixated amputation, then fixated minor, followed by
            // the same three for unfixated wounds. Minor headers are suppressed whenever a
            // non-minor wound exists.
            AddHeaders(WoundCategory.Normal, true);
            AddHeaders(WoundCategory.Amputation, true);
            if (!anyNormal)
            {
                AddHeaders(WoundCategory.Minor, true);
            }

            AddHeaders(WoundCategory.Normal, false);
            AddHeaders(WoundCategory.Amputation, false);
            if (!anyNormal)
            {
                AddHeaders(WoundCategory.Minor, false);
            }

            CollectionPool<List<string>, string>.Release(woundsCache);

            var absoluteEffects = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();

            foreach (BodyPartWound wound in wounds)
            {
                // When a normal wound exists, minor wounds contribute no effects. Fixable effects
                // of fixated wounds are also skipped, since fixation stops them. What remains is
                // summed per effect id.
                if (wound.WoundCategory == WoundCategory.Minor && anyNormal)
                {
                    continue;
                }

                foreach (int subWoundId in wound.SubWounds)
                {
                    WoundEffect woundEffect = effectsController.First<WoundEffect>(subWoundId);
                    if (woundEffect.IsFixable && wound.IsFixated)
                    {
                        continue;
                    }

                    if (!absoluteEffects.TryAdd(woundEffect.EffectId, woundEffect.ViewValue))
                    {
                        absoluteEffects[woundEffect.EffectId] += woundEffect.ViewValue;
                    }
                }
            }

            foreach (KeyValuePair<string, float> keyValuePair in absoluteEffects)
            {
                AddWoundEffectProperty(keyValuePair.Key, keyValuePair.Value);
            }

            CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(absoluteEffects);

            // Each attached status effect appears once, formatted with the status's view value as
            // a percentage. Wounds whose attached status is no longer found add no row and are not
            // marked as shown.
            foreach (BodyPartWound wound in wounds)
            {
                if (!wound.HasAttachedEffect || _attachedEffectsIds.Contains(wound.AttachedEffectId))
                {
                    continue;
                }

                string name = Localization.Get("wound." + wound.AttachedEffectId + ".name");
                StatusEffect status = StatusEffectsSystem.FindById(effectsController, wound.AttachedEffectId);
                if (status != null)
                {
                    AddPanelToTooltip().SetName(FormatHelper.SafeFormat(name, FormatHelper.To100Percent(status.ViewValue))).SetNameColor(Colors.Yellow);
                    _attachedEffectsIds.Add(wound.AttachedEffectId);
                }
            }

            // Only the first fixated wound produces the resolution row, with its tick count and
            // the slot's average resolution chance, or 0% for an amputation. The break ends the
            // loop.
            foreach (BodyPartWound wound in wounds)
            {
                if (wound.IsFixated)
                {
                    string resVal = FormatHelper.To100Percent(wound.IsAmputation ? 0f : WoundSystem.GetWoundSlotAvgResolutionChance(woundSlotId, effectsController));
                    string toLocalizeText = Localization.Get("tooltip.TicksToResolution");

                    string tickVal = FormatHelper.ToInt(wound.ResolutionTick, false) + " " + Localization.Get("ui.label.turns");
                    AddPanelToTooltip().SetIcon("common_time_with_plus")
                        .SetName(FormatHelper.SafeFormat(toLocalizeText, FormatHelper.WrapInColor(tickVal, Colors.White)))
                        .SetNameColor(Colors.Green).SetValue(FormatHelper.WrapInColor(resVal, Colors.White))
                        .SetValueColor(Colors.White);
                    break;
                }
            }

            // Set last, after all rows. BuildEmptyTooltip had cleared it, so it never goes out of
            // date when this method returns early.
            tooltip.SetCaption2(Localization.Get($"woundslot.nature.{nature}"));
        }

        public void BuildFistTooltip(Player player, BasePickupItem item)
        {
            BuildItemTooltip(item);
            // Bare fists and arm stumps are not real loot, so after the normal item build their
            // right caption and price block are removed.
            if (player.CreatureData.Inventory.BareHandsSlot.Items.Contains(item) || player.CreatureData.Inventory.ArmStumpSlot.Items.Contains(item))
            {
                _tooltip.SetCaption1Right(string.Empty);
                _tooltip.HidePriceBlock();
            }
        }

        public void BuildStationTooltip(Station station, StationStatus stationStatus, Mission mission = null)
        {
            // A station with a pending mission shows the mission tooltip instead. The station
            // status is not used in that case.
            if (mission != null)
            {
                BuildMissionTooltip(mission);
                return;
            }

            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(Localization.Get($"station.{station.Id}.name"), Colors.White);
            tooltip.SetCaption2(Localization.Get($"station.{station.Id}.type"));

            TooltipProperty prop = AddPanelToTooltip();
            prop.Initialize(ItemPropertyType.StationStatus, Localization.Get("station.status." + stationStatus), TooltipProperty.ComprasionType.None);

            // Stations locked after capture and stations closed for lack of reputation show their
            // status in light red.
            if (stationStatus == StationStatus.LockedAfterCapture || stationStatus == StationStatus.NoReputationToVisit)
            {
                prop.SetValueColor(Colors.LightRed);
            }

            switch (stationStatus)
            {
                case StationStatus.LockedAfterCapture:
                    {
                        AddPanelToTooltip().Initialize(ItemPropertyType.StationOwner, Localization.Get($"faction.{station.OwnerFactionId}.name"));
                        // Unlock time is the last capture time plus the global owner-change
                        // cooldown in hours, minus the current space time. It can go negative once
                        // the cooldown has passed.
                        TimeSpan timeLeft = station.LastCapturedTime.AddHours(Data.Global.StationChangeOwnerCooldownHours) - SpaceTime.Time;
                        AddPanelToTooltip().Initialize(ItemPropertyType.TimeRemains, FormatHelper.ToLocalizedDaysAndHours(timeLeft));
                    }
                    break;

                // Open stations list owner, tech, power and their weekly deltas, and population.
                // Consumed items with their prices go in grid 0, and items produced by the current
                // barter receipts go in grid 1.
                case StationStatus.Invited:
                case StationStatus.Free:
                    {
                        AddPanelToTooltip().Initialize(ItemPropertyType.StationOwner, Localization.Get($"faction.{station.OwnerFactionId}.name"));

                        int techVal = Mathf.FloorToInt(station.GainedTechLevel);

                        string tech = techVal.ToString();

                        AddPanelToTooltip().Initialize(ItemPropertyType.Technology, tech);

                        string techExpDelta = FormatHelper.AddPlusPrefix(Mathf.FloorToInt(station.TechExpIncomeDelta.LastWeek));

                        AddPanelToTooltip().Initialize(ItemPropertyType.TechExpDelta, techExpDelta + "/" + Localization.Get("ui.label.week_short"));

                        AddPanelToTooltip().Initialize(ItemPropertyType.Power, $"{station.GainedPower}");

                        string powerIncomeDelta = FormatHelper.AddPlusPrefix(Mathf.FloorToInt(station.PowerIncomeDelta.LastWeek));

                        AddPanelToTooltip().Initialize(ItemPropertyType.PowerDelta, powerIncomeDelta + "/" + Localization.Get("ui.label.week_short"));

                        AddPanelToTooltip().Initialize(ItemPropertyType.Population, $"{station.Population}");
                        AddPanelToTooltip().Initialize(ItemPropertyType.RequiredItems, string.Empty);

                        StartItemIconsBlock(0);
                        foreach (KeyValuePair<string, float> keyValuePair in station.ConsumableItems)
                        {
                            AddItemIconWithPrice(0, keyValuePair.Key, keyValuePair.Value);
                        }
                        EndItemIconsBlock(0);

                        AddPanelToTooltip().Initialize(ItemPropertyType.ProduceItems, string.Empty);

                        StartItemIconsBlock(1);

                        ItemsPrices itemsPrices = _state.Get<ItemsPrices>();

                        // Output items from several receipts are de-duplicated while keeping
                        // first-seen order, so each produced item is shown once with its market
                        // price.
                        List<string> unique = new List<string>();

                        foreach (string receiptId in station.CurrentReceipts)
                        {
                            List<ItemQuantity> outputItems = Data.BarterReceipts.GetRecord(receiptId).OutputItems;

                            foreach (ItemQuantity outItem in outputItems)
                            {
                                if (!unique.Contains(outItem.ItemId))
                                {
                                    unique.Add(outItem.ItemId);
                                }
                            }
                        }

                        foreach (string itemId in unique)
                        {
                            AddItemIconWithPrice(1, itemId, itemsPrices.GetPrice(itemId));
                        }
                        EndItemIconsBlock(1);
                    }
                    break;
            }
        }

        public void BuildMissionTooltip(Mission mission)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip();
            tooltip.SetCaption1(MissionSystem.GetMissionName(_state.Get<Factions>(), mission), Colors.White);
            tooltip.SetCaption2(Localization.Get($"station.{mission.StationId}.type"));

            Factions factions = _state.Get<Factions>();
            Missions missions = _state.Get<Missions>();
            Statistics statistics = _state.Get<Statistics>();
            Difficulty difficulty = _state.Get<Difficulty>();

            Faction beneficiaryFaction = factions.Get(mission.BeneficiaryFactionId);
            Faction victimFaction = factions.Get(mission.VictimFactionId);
            // The other mission at the same station, fetched with the second argument true. It
            // fills the victim-side section for procedural missions.
            Mission anotherMission = missions.Get(mission.StationId, true);

            // CEO eliminations skip the reputation wing and list the victim under the beneficiary
            // instead. Story missions show the wing with only the beneficiary side.
            if (mission.ProcMissionType != ProceduralMissionType.CEOElimination)
            {
                AddReputationWing(beneficiaryFaction, mission.IsStoryMission ? null : victimFaction);
            }

            AddPanelToTooltip().Initialize(ItemPropertyType.Beneficiary, Localization.Get($"faction.{mission.BeneficiaryFactionId}.name"));
            if (mission.ProcMissionType == ProceduralMissionType.CEOElimination)
            {
                AddPanelToTooltip().Initialize(ItemPropertyType.Victim, Localization.Get($"faction.{mission.VictimFactionId}.name"));
            }

            if (mission.IsStoryMission)
            {
                AddPanelToTooltip().Initialize(ItemPropertyType.Mission, Localization.Get($"missiontype.story.name"));
                AddPanelToTooltip().Initialize(ItemPropertyType.PowerContentration, $"{MissionSystem.GetTotalMonstersPoints(statistics, difficulty, mission)}");
                // Story missions always show difficulty "5" and no reward points.
                AddPanelToTooltip().Initialize(ItemPropertyType.MissionDifficulty, "5");
            }
            else
            {
                AddPanelToTooltip().Initialize(ItemPropertyType.Mission, Localization.Get($"missiontype.{mission.ProcMissionType}.name"));
                AddPanelToTooltip().Initialize(ItemPropertyType.PowerContentration, $"{MissionSystem.GetTotalMonstersPoints(statistics, difficulty, mission)}");

                AddPanelToTooltip().Initialize(ItemPropertyType.MissionRewardPoints, $"{mission.OriginalRewardPoints}");
                AddPanelToTooltip().Initialize(ItemPropertyType.MissionDifficulty, $"{mission.MissionDifficulty}");
            }

            AddPanelToTooltip().Initialize(ItemPropertyType.FloorsCount, $"{MissionSystem.GetFloorsCount(mission)}");

            // Procedural non-CEO missions get a second section, after a break line, describing the
            // paired mission from the victim's side.
            if (!mission.IsStoryMission && mission.ProcMissionType != ProceduralMissionType.CEOElimination)
            {
                AddBreakLine();
                AddPanelToTooltip().Initialize(ItemPropertyType.Victim, Localization.Get($"faction.{mission.VictimFactionId}.name"));
                AddPanelToTooltip().Initialize(ItemPropertyType.Mission, Localization.Get($"missiontype.{anotherMission.ProcMissionType}.name"));
                AddPanelToTooltip().Initialize(ItemPropertyType.PowerContentration, $"{MissionSystem.GetTotalMonstersPoints(statistics, difficulty, anotherMission)}");

                AddPanelToTooltip().Initialize(ItemPropertyType.MissionRewardPoints, $"{anotherMission.OriginalRewardPoints}");
                AddPanelToTooltip().Initialize(ItemPropertyType.MissionDifficulty, $"{anotherMission.MissionDifficulty}");
                AddPanelToTooltip().Initialize(ItemPropertyType.FloorsCount, $"{MissionSystem.GetFloorsCount(anotherMission)}");
            }

            AddBreakLine();
            TimeSpan timeLeft = mission.ExpireTime - SpaceTime.Time;
            AddPanelToTooltip().Initialize(ItemPropertyType.TimeRemains, FormatHelper.ToLocalizedDaysAndHours(timeLeft));
        }

        public void BuildAmmoSlotTooltip(BasePickupItemRecord record, BasePickupItemRecord overrideRecord = null)
        {
            // Stores ammo-slot context so that BuildItemAdditionalTooltip and RestoreItemTooltip
            // rebuild this ammo view rather than an item view.
            _lastShowedItem = null;
            _lastShowedItemRecord = record;
            _lastShowedOverrideAmmoRecord = overrideRecord;
            _lastItemMousePos = Input.mousePosition;
            _lastShowedIsAmmoSlot = true;

            _state.Resolve(_itemTooltipBuilder);
            // The override record is displayed when given. The slot's own record id is always
            // passed separately.
            _itemTooltipBuilder.BuildAmmoSlot(overrideRecord ?? record, record.Id);
        }

        public void BuildQmorphTooltip(int currentVal, QmorphosRecord state, Difficulty difficulty)
        {
            PropertiesTooltip tooltip = BuildEmptyTooltip(false, true);
            tooltip.SetCaption1(Localization.Get("ui.qmorphos.stage." + state.StageLocTag), Colors.Yellow);
            tooltip.SetCaption2(Localization.Get("ui.label.qmorph_stage"));

            // The tooltip uses the higher of the two eccolapse chances, the one after death and
            // the ordinary one.
            float ecolapseChance = Mathf.Max(state.EcolapseChanceAfterDeath, state.EcolapseChance);
            int allResistBonus = state.AllResistBonus;
            float qmorphDamageMult = state.DamageMult;
            float healthMult = state.HealthMult;

            // Damage, health and resist values from the stage record are adjusted for difficulty
            // through the ref parameters. Each row below appears only when its adjusted value
            // differs from neutral (0 for resists, 1 for multipliers).
            CreatureSystem.GetQmorphEffectValues(difficulty, ref allResistBonus, ref qmorphDamageMult, ref healthMult);

            if (ecolapseChance > 0)
            {
                AddPanelToTooltip().SetIcon("common_ecccolapse_chance_red").LocalizeName("tooltip.EccolapseChance").SetNameColor(Colors.LightRed).SetValue(FormatHelper.To100Percent(ecolapseChance));
            }

            if (qmorphDamageMult != 1)
            {
                AddPanelToTooltip().SetIcon("common_damage_melee_red").LocalizeName("tooltip.Damage").SetNameColor(Colors.LightRed).SetValue(FormatHelper.To100Percent(qmorphDamageMult));
            }

            if (allResistBonus != 0)
            {
                AddPanelToTooltip().SetIcon("common_shield_red").LocalizeName("tooltip.Resistances").SetNameColor(Colors.LightRed).SetValue(FormatHelper.AddPlusPrefix(allResistBonus));
            }

            if (healthMult != 1)
            {
                AddPanelToTooltip().SetIcon("common_health_red").LocalizeName("tooltip.Health").SetNameColor(Colors.LightRed).SetValue(FormatHelper.To100Percent(healthMult));
            }

            TooltipProperty prop = AddPanelToTooltip().SetIcon("common_aggro_red").LocalizeName("tooltip.Aggression").SetNameColor(Colors.LightRed);
            // Aggression has three levels. Somnia stages are low, stages that cannot melee doors
            // are medium, and all others are high.
            if (state.Somnia)
            {
                prop.SetValue(Localization.Get("ui.label.low").ToUpper());
            }
            else if (!state.CanMeleeAttackDoor)
            {
                prop.SetValue(Localization.Get("ui.label.medium").ToUpper());
            }
            else
            {
                prop.SetValue(Localization.Get("ui.label.high").ToUpper());
            }

            _tooltip.AddContent(_redSeparator.gameObject);
            _redSeparator.gameObject.SetActive(true);

            // The next phase starts one level above this stage's maximum. Example: MaxLevel 4
            // shows 5, and a current value of 6, already past it, shows "-".
            int nextPhaseVal = state.MaxLevel + 1;
            AddPanelToTooltip().SetIcon("common_qmorph_progression_red").LocalizeName("tooltip.NextPhase").SetNameColor(Colors.LightRed).SetValue(currentVal > nextPhaseVal ? "-" : nextPhaseVal.ToString()).SetValueColor(Colors.Yellow);
        }

        public void BuildItemTooltip(BasePickupItem item)
        {
            // Outside a dungeon no player exists, and the builder then receives _currentMercenary
            // as the mercenary whose stats frame the item.
            Player player = SingletonMonoBehaviour<DungeonGameMode>.Instance != null ? SingletonMonoBehaviour<DungeonGameMode>.Instance.Creatures.Player : null;

            _lastShowedItem = item;
            _lastShowedItemRecord = null;
            _lastItemMousePos = Input.mousePosition;
            _lastShowedIsAmmoSlot = false;

            _state.Resolve(_itemTooltipBuilder);
            _itemTooltipBuilder.Build(item, player, player == null ? _currentMercenary : player.Mercenary);
        }

        public void BuildItemTooltip(BasePickupItemRecord itemRecord)
        {
            _lastItemMousePos = Input.mousePosition;
            _lastShowedItemRecord = itemRecord;
            _lastShowedItem = null;
            _lastShowedIsAmmoSlot = false;

            _state.Resolve(_itemTooltipBuilder);
            _itemTooltipBuilder.Build(itemRecord);
        }

        public void BuildItemAdditionalTooltip()
        {
            // Does nothing when no item was shown yet or the additional view is already up, so
            // repeated hint presses do not rebuild it.
            if ((_lastShowedItem == null && _lastShowedItemRecord == null) || _tooltip.IsAdditionalTooltip)
            {
                return;
            }

            Player player = SingletonMonoBehaviour<DungeonGameMode>.Instance != null ? SingletonMonoBehaviour<DungeonGameMode>.Instance.Creatures.Player : null;

            _state.Resolve(_itemTooltipBuilder);

            if (_lastShowedIsAmmoSlot)
            {
                _itemTooltipBuilder.BuildAmmoSlotAdditional(_lastShowedOverrideAmmoRecord ?? _lastShowedItemRecord, _lastShowedItemRecord.Id);
            }
            else
            {
                _itemTooltipBuilder.BuildAdditionalInfo(_lastShowedItem, _lastShowedItemRecord, player == null ? _currentMercenary : player.Mercenary);
            }

            // The refresh happens at the stored mouse position before the flag is set. The
            // IsTooltipWithAdditHintActive check then reports the extended view.
            _tooltip.ForceRefresh(_lastItemMousePos);
            _tooltip.IsAdditionalTooltip = true;
        }

        /// <summary>
        /// Rebuilds the base view from the stored item, record or ammo slot, for example after the
        /// additional view, and refreshes it at the original mouse position.
        /// </summary>
        public void RestoreItemTooltip()
        {
            if ((_lastShowedItem == null && _lastShowedItemRecord == null))
            {
                return;
            }

            Player player = SingletonMonoBehaviour<DungeonGameMode>.Instance != null ? SingletonMonoBehaviour<DungeonGameMode>.Instance.Creatures.Player : null;

            _state.Resolve(_itemTooltipBuilder);

            if (!_lastShowedIsAmmoSlot)
            {
                if (_lastShowedItem != null)
                {
                    _itemTooltipBuilder.Build(_lastShowedItem, player, player == null ? _currentMercenary : player.Mercenary);
                }
                else if (_lastShowedItemRecord != null)
                {
                    _itemTooltipBuilder.Build(_lastShowedItemRecord);
                }
            }
            else
            {
                _itemTooltipBuilder.BuildAmmoSlot(_lastShowedOverrideAmmoRecord ?? _lastShowedItemRecord, _lastShowedItemRecord.Id);
            }

            _tooltip.ForceRefresh(_lastItemMousePos);
        }

        public void HideTooltip()
        {
            _tooltip.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only attaches the grid to the panel. Icons are added with the AddItemIcon methods and
        /// the grid is laid out and shown by EndItemIconsBlock with the same index.
        /// </summary>
        public void StartItemIconsBlock(int blockIndex)
        {
            _tooltip.AddContent(_itemsGridBlocks[blockIndex].gameObject);
        }

        public void BeginResistsBlock()
        {
            _tooltip.AddContent(_resistsGridBlock.gameObject);
            // Padding is reset on every begin because OffsetLeftResistsBlock changes it in place
            // and the grid object is reused.
            var horizontalLayoutGroup = _resistsGridBlock.GetComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.padding.left = _resistsGroupDefaultPaddingLeft;
        }

        public void OffsetLeftResistsBlock(int offset)
        {
            var horizontalLayoutGroup = _resistsGridBlock.GetComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.padding.left = _resistsGroupDefaultPaddingLeft + offset;
        }

        public void EndResistsBlock()
        {
            RectTransform rt = _resistsGridBlock.transform as RectTransform;
            
            var horizontalLayoutGroup = _resistsGridBlock.GetComponent<HorizontalLayoutGroup>();
            // When any icon shows an equipped comparison value, the row grows from 16 to 22 units
            // tall and its top padding becomes -6 to make room.
            bool withEquippedValues = _usedResistIcons.Any(i => i.IsEquippedValueShowing);
            horizontalLayoutGroup.padding.top = withEquippedValues ? -6 : 0;

            rt.sizeDelta = new Vector2(rt.sizeDelta.x, withEquippedValues ? 22 : 16); 
            _resistsGridBlock.gameObject.SetActive(true);
        }

        public void AddResist(string dmgType, List<DmgResist> currentResists, List<string> immunities = null, List<DmgResist> equippedResists = null)
        {
            var iconComponent = _resistIconsPool.Take().GetComponent<ResistIconTooltipAdapter>();
            // Parented with worldPositionStays false so the icon takes the grid's local layout. It
            // is tracked for return to the pool.
            iconComponent.transform.SetParent(_resistsGridBlock, false);
            iconComponent.Initialize(dmgType, currentResists, immunities, equippedResists);
            _usedResistIcons.Add(iconComponent);
        }
        
        public void AddResist(string dmgType, float value)
        {
            var iconComponent = _resistIconsPool.Take().GetComponent<ResistIconTooltipAdapter>();
            iconComponent.transform.SetParent(_resistsGridBlock, false);
            iconComponent.Initialize(dmgType, value);
            _usedResistIcons.Add(iconComponent);
        }

        public void AddItemIcon(int blockIndex, string itemId, bool yellowBorder = false)
        {
            RectTransform itemsGridBlock = _itemsGridBlocks[blockIndex];

            List<TooltipItemIcon> usedTooltipItemIcons = _usedTooltipItemIcons[blockIndex];
            TooltipItemIcon iconComponent = _smallItemIconsPool.Take().GetComponent<TooltipItemIcon>();
            iconComponent.Initialize(itemId, false);

            iconComponent.transform.SetParent(itemsGridBlock.transform, false);

            if (yellowBorder)
            {
                iconComponent.MakeYellowBg();
            }

            // Wide icons, with a preferred width over 24, go to the front of both the used list
            // and the sibling order. Narrow ones go to the end, so wide icons always lead the
            // grid.
            if (iconComponent.LayoutElement.preferredWidth > 24f)
            {
                usedTooltipItemIcons.Insert(0, iconComponent);
                iconComponent.transform.SetAsFirstSibling();
            }
            else
            {
                usedTooltipItemIcons.Add(iconComponent);
                iconComponent.transform.SetAsLastSibling();
            }
        }

        public void AddItemIconWithPrice(int blockIndex, string itemId, float price)
        {
            TooltipItemIcon iconComponent = _smallItemIconsPool.Take().GetComponent<TooltipItemIcon>();
            iconComponent.Initialize(itemId, false);

            iconComponent.transform.SetParent(_itemsGridBlocks[blockIndex].transform, false);

            if (iconComponent.LayoutElement.preferredWidth > 24f)
            {
                _usedTooltipItemIcons[blockIndex].Insert(0, iconComponent);
                iconComponent.transform.SetAsFirstSibling();
            }
            else
            {
                _usedTooltipItemIcons[blockIndex].Add(iconComponent);
                iconComponent.transform.SetAsLastSibling();
            }

            // The price setup runs after placement. The icon receives the shared ItemsPrices along
            // with the given price.
            iconComponent.ConfigurePrice(_state.Get<ItemsPrices>(), itemId, price);
        }

        public void AddItemIconWithQuantity(int blockIndex, string itemId, int available, int requireCount)
        {
            TooltipItemIcon iconComponent = _smallItemIconsPool.Take().GetComponent<TooltipItemIcon>();
            iconComponent.Initialize(itemId, false);

            iconComponent.transform.SetParent(_itemsGridBlocks[blockIndex].transform, false);

            if (iconComponent.LayoutElement.preferredWidth > 24f)
            {
                _usedTooltipItemIcons[blockIndex].Insert(0, iconComponent);
                iconComponent.transform.SetAsFirstSibling();
            }
            else
            {
                _usedTooltipItemIcons[blockIndex].Add(iconComponent);
                iconComponent.transform.SetAsLastSibling();
            }

            // Shows owned versus required amounts and turns the icon red when the player has fewer
            // than needed.
            iconComponent.ConfigureAvailability(available, requireCount);
            if (available < requireCount)
            {
                iconComponent.MakeRed();
            }
        }

        /// <summary>
        /// Lays out icons in rows 156 units wide starting at x = 1. Wide icons take 52 units and
        /// narrow ones 26, spacing included, so a row fits six narrow or three wide icons. The grid
        /// height is then set to the number of rows times 26.
        /// </summary>
        public void EndItemIconsBlock(int blockIndex)
        {
            float rowHeight = 26;
            RectTransform itemsGridBlock = _itemsGridBlocks[blockIndex];
            List<TooltipItemIcon> icons = _usedTooltipItemIcons[blockIndex];

            CalculateIconPositions(icons, _iconPositions, 50f, 24f, 2f, 156f, 1f, rowHeight);
            SetItemIconsPositions(icons, _iconPositions);
            float height = CalculateGridHeight(_iconPositions, rowHeight);

            itemsGridBlock.sizeDelta = new Vector2(itemsGridBlock.sizeDelta.x, height);
            itemsGridBlock.gameObject.SetActive(true);
        }

        private void CalculateIconPositions(List<TooltipItemIcon> icons, List<Vector2> iconPositions, float wideIconBaseSize, float normalIconBaseSize, float spacing, float maxRowWidth, float startX, float rowHeight)
        {
            float currentX = startX;
            float yPos = 0f;
            iconPositions.Clear();

            foreach (TooltipItemIcon icon in icons)
            {
                // Size is chosen by the same 24-unit preferred-width threshold the Add methods use
                // to order icons.
                float iconSize = icon.LayoutElement.preferredWidth > normalIconBaseSize ? wideIconBaseSize + spacing : normalIconBaseSize + spacing;

                // Wraps when the icon would end past the row width measured from startX. Example:
                // three wide icons end at 52, 104 and 156 and fit. A fourth would end at 208, so
                // it drops to y = -26 and x resets to 1.
                if ((currentX + iconSize) - startX > maxRowWidth)
                {
                    yPos -= rowHeight;
                    currentX = startX;
                }

                iconPositions.Add(new Vector2(currentX, yPos));
                currentX += iconSize;
            }
        }

        private void SetItemIconsPositions(List<TooltipItemIcon> icons, List<Vector2> iconPositions)
        {
            // Positions are matched by index, so icons and positions must come from the same
            // CalculateIconPositions call.
            for (int i = 0; i < icons.Count; i++)
            {
                RectTransform rt = icons[i].transform as RectTransform;
                rt.anchoredPosition = iconPositions[i];
            }
        }

        private float CalculateGridHeight(List<Vector2> positions, float rowHeight)
        {
            if (positions.Count == 0)
            {
                return 0f;
            }

            // Rows go downward from y = 0, so the lowest y plus one row height gives the total.
            // Example: two rows give 26 + 26 = 52, and an empty grid gives 0.
            return Math.Abs(positions.Min(position => position.y)) + rowHeight;
        }

        private void ReturnAllToPools()
        {
            // Each row's name colour is reset before it goes back to the pool. The used lists are
            // cleared so the next build starts empty.
            foreach (TooltipProperty text in _usedPropertyPanels)
            {
                text.SetNameColor(_normalPropertyColor);
                _itemPropertiesPool.Put(text.gameObject, true);
            }

            _usedPropertyPanels.Clear();

            foreach (GameObject breakLine in _usedBreakLines)
            {
                _breakLinesPool.Put(breakLine, true);
            }

            _usedBreakLines.Clear();

            // Icon lists are emptied but the dictionary keys stay, keeping one list per grid index
            // for the factory's lifetime.
            foreach (KeyValuePair<int, List<TooltipItemIcon>> usedIcon in _usedTooltipItemIcons)
            {
                foreach (TooltipItemIcon tooltipItemIcon in usedIcon.Value)
                {
                    _smallItemIconsPool.Put(tooltipItemIcon.gameObject, true);
                }

                usedIcon.Value.Clear();
            }

            _expBlock.gameObject.SetActive(false);
            _tooltipReputationWing.gameObject.SetActive(false);
            _noDataBlock.gameObject.SetActive(false);
            _falloffBlock.gameObject.SetActive(false);
            _redSeparator.gameObject.SetActive(false);

            // Grids and the resist row are moved back under the factory's own object and hidden,
            // so they no longer sit inside the panel's content until a builder attaches them
            // again.
            foreach (RectTransform itemsGridBlock in _itemsGridBlocks)
            {
                itemsGridBlock.transform.SetParent(gameObject.transform, false);
                itemsGridBlock.gameObject.SetActive(false);
            }

            foreach (ResistIconTooltipAdapter icon in _usedResistIcons)
            {
                _resistIconsPool.Put(icon.gameObject, true);
            }
            _usedResistIcons.Clear();
            _resistsGridBlock.transform.SetParent(gameObject.transform, false);
            _resistsGridBlock.gameObject.SetActive(false);
        }


        public TooltipProperty AddPanelToTooltip()
        {
            // Pooled rows keep state from earlier use, so each one is emptied and given the
            // default name and value colours before being attached. It is returned for fluent
            // chaining.
            var properyComponent = _itemPropertiesPool.Take().GetComponent<TooltipProperty>();
            _usedPropertyPanels.Add(properyComponent);
            properyComponent.gameObject.SetActive(true);
            properyComponent.Empty();
            properyComponent.SetNameColor(_normalPropertyColor);
            properyComponent.SetValueColor(Colors.White);
            _tooltip.AddContent(properyComponent.gameObject);

            return properyComponent;
        }

        public void AddPriceBlock(string itemId)
        {
            // Price is rounded to an integer. The owned count spans mercenaries and magnum cargo.
            int itemPrice = Mathf.RoundToInt(ItemsPrices.GetPrice(itemId));
            int itemCount = ItemInteractionSystem.Count(_state.Get<Mercenaries>(), MagnumCargo, itemId);

            MagnumProgression magnumData = _state.Get<MagnumProgression>();
            int totalUpgradeCost = 0;
            // Totals how many of this item the enabled and not yet purchased magnum perks still
            // need. Example: two such perks listing it twice and once give 3.
            foreach (MagnumPerkRecord record in Data.MagnumPerks.Records)
            {
                if (record.Enabled && record.UpgradePrice.Contains(itemId) && !magnumData.IsPerkPurchased(record.Id))
                {
                    totalUpgradeCost += record.UpgradePrice.Count(t => t == itemId);
                }
            }

            _tooltip.SetPriceBlock(itemPrice, itemCount, totalUpgradeCost);
        }

        public void AddBreakLine()
        {
            GameObject breakLine = _breakLinesPool.Take();
            _usedBreakLines.Add(breakLine);
            breakLine.SetActive(true);
            _tooltip.AddContent(breakLine.gameObject);
        }

        public void AddReputationWing(Faction left, Faction right)
        {
            _tooltipReputationWing.Initialize(left, right);
            _tooltipReputationWing.gameObject.SetActive(true);
            // Parented straight to the panel's transform rather than through AddContent.
            _tooltipReputationWing.transform.SetParent(_tooltip.transform, false);
        }

        public void AddCompareBlock(BasePickupItem equipedItem)
        {
            _tooltip.SetCompareBlock(equipedItem);
        }

        /// <summary>
        /// Joins localized weapon class and subclass limits with commas, classes first. It returns
        /// an empty string when the perk has neither, and otherwise the text wrapped in green.
        /// </summary>
        private string GeneratePerkUsableLimits(PerkRecord perkRecord)
        {
            List<WeaponClass> weaponClassLimit = perkRecord.ActiveWeaponClassLimit;
            List<WeaponSubClass> weaponSubClassLimit = perkRecord.ActiveWeaponSubClassLimit;
            string weaponClassLimitStr = weaponClassLimit.Any() ? string.Join(", ", weaponClassLimit.Select(e => Localization.Get($"weapon.class.{e}"))) : string.Empty;
            string weaponSubClassLimitStr = weaponSubClassLimit.Any() ? string.Join(", ", weaponSubClassLimit.Select(e => Localization.Get($"weapon.subclass.{e}"))) : string.Empty;
            string usableLimitsValue = string.Empty;
            if (!string.IsNullOrEmpty(weaponClassLimitStr) && !string.IsNullOrEmpty(weaponSubClassLimitStr))
            {
                usableLimitsValue = $"{weaponClassLimitStr}, {weaponSubClassLimitStr}";
            }
            else if (!string.IsNullOrEmpty(weaponClassLimitStr))
            {
                usableLimitsValue = weaponClassLimitStr;
            }
            else if (!string.IsNullOrEmpty(weaponSubClassLimitStr))
            {
                usableLimitsValue = weaponSubClassLimitStr;
            }

            if (!string.IsNullOrEmpty(usableLimitsValue))
            {
                return FormatHelper.WrapInColor(usableLimitsValue, Colors.Green);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps known parameter names to rows, in the order the perk lists them. Unknown names are
        /// skipped. Most F-prefixed names show FloatVal as a percentage and I-prefixed ones IntVal,
        /// while several B- and I-prefixed flags show only a labelled row with no value.
        /// </summary>
        private void AddPerkParameters(List<PerkParameter> perkParameters)
        {
            foreach (var perkParameter in perkParameters)
            {
                switch (perkParameter.Name)
                {
                    case "FRangeAccuracy":
                        AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.RangeAccuracy").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FMeleeAccuracy":
                        AddPanelToTooltip().SetIcon("common_accuracy_melee").LocalizeName("tooltip.MeleeAccuracy").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPistolAccuracy":
                        AddPanelToTooltip().Initialize(ItemPropertyType.PistolAccuracy, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FRangeDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.Damage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FScatter":
                        AddPanelToTooltip().SetIcon("common_scatterangle").LocalizeName("tooltip.ScatterAngle").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FAccuracyCoverBonus":
                        AddPanelToTooltip().Initialize(ItemPropertyType.CoverAccuracy, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "BThirdWeaponSlot":
                        AddPanelToTooltip().Initialize(ItemPropertyType.SecondarySlot, "+1");
                        break;
                    case "BSecondChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.SecondChance, string.Empty);
                        break;
                    case "IVestSlots":
                        AddPanelToTooltip().Initialize(ItemPropertyType.BonusVestSlots, "+" + perkParameter.IntVal);
                        break;
                    case "IReloadTime":
                        AddPanelToTooltip().SetIcon("common_time").LocalizeName("tooltip.ReloadDuration").SetValue(string.Format("{0} {1}", perkParameter.IntVal, Localization.Get("ui.label.actionpoints_short")));
                        break;
                    case "IWeaponDistance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.WeaponRange, "+" + perkParameter.IntVal);
                        break;
                    case "FDodge":
                        AddPanelToTooltip().Initialize(ItemPropertyType.DodgeChance, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FStarvDelta":
                        AddPanelToTooltip().SetIcon("common_food").LocalizeName("tooltip.SatietyDrain").SetValue(FormatHelper.WrapTo100PercentInCal(perkParameter.FloatVal));
                        break;
                    case "FResists":
                        AddPanelToTooltip().Initialize(ItemPropertyType.AllResists, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.AllDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FMeleeDamage":
                        AddPanelToTooltip().SetIcon("common_damage_melee").LocalizeName("tooltip.MeleeDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IResists":
                        AddPanelToTooltip().Initialize(ItemPropertyType.AllResists, "+" + perkParameter.IntVal);
                        break;
                    case "IMaxHealth":
                        AddPanelToTooltip().SetIcon("common_health").LocalizeName("tooltip.Health").SetValue(FormatHelper.AddPlusPrefix(perkParameter.IntVal));
                        break;
                    case "IMaxPain":
                        AddPanelToTooltip().Initialize(ItemPropertyType.MaxPainThreshold, "+" + perkParameter.IntVal);
                        break;
                    case "IMaxStarvation":
                        AddPanelToTooltip().Initialize(ItemPropertyType.StarvationLimit, "+" + perkParameter.IntVal);
                        break;
                    case "FMaxPainThreshold":
                        AddPanelToTooltip().Initialize(ItemPropertyType.MaxPainThreshold, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPainMult":
                        AddPanelToTooltip().Initialize(ItemPropertyType.AllDmgToPain, string.Empty);
                        break;
                    case "FWoundChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.WoundChance, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FCritChance":
                        AddPanelToTooltip().SetIcon("common_critchance").LocalizeName("tooltip.CritChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FRangeCritChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.RangeCritChance, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FDoWoundChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.DoWoundChance, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FDoAmpChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.DoAmputationChance, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IHealthRegen":
                        AddPanelToTooltip().SetIcon("common_health").LocalizeName("tooltip.Regenerate").SetValue(FormatHelper.AddPlusPrefix(perkParameter.IntVal));
                        break;
                    case "ITurretHealth":
                        AddPanelToTooltip().Initialize(ItemPropertyType.TurretHealth, $"{perkParameter.IntVal}");
                        break;
                    case "FTurretDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.TurretDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FGrenadeDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.GrenadeDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FShardDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.ShardDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FShellAmmoDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.ShellAmmoDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FSprintAccDebuff":
                        AddPanelToTooltip().Initialize(ItemPropertyType.SprintAccuracyDebuff, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IMeleeThrowBack":
                        AddPanelToTooltip().Initialize(ItemPropertyType.ThrowbackDistance, "+" + perkParameter.IntVal);
                        break;
                    case "IAllConsumablesStack":
                        AddPanelToTooltip().Initialize(ItemPropertyType.AllConsumablesStack, "+" + perkParameter.IntVal);
                        break;
                    case "FWeightAffectDodge":
                        AddPanelToTooltip().Initialize(ItemPropertyType.WeightAffectDodge, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FWeaponDurability":
                        AddPanelToTooltip().SetIcon("common_condition").LocalizeName("tooltip.AllWeaponCondition").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FArmorDurability":
                        AddPanelToTooltip().SetIcon("common_condition").LocalizeName("tooltip.AllArmorCondition").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    // Fire duration adds two rows from the same value: turns for fire duration and
                    // action points for burning time.
                    case "IFireDuration":
                        AddPanelToTooltip().Initialize(ItemPropertyType.FireDuration, string.Format("+{0} {1}", perkParameter.IntVal, Localization.Get("ui.label.turns")));
                        AddPanelToTooltip().Initialize(ItemPropertyType.BurningTime, string.Format("+{0} {1}", perkParameter.IntVal, Localization.Get("ui.label.actionpoints_short")));
                        break;
                    case "ILootCorpseItem":
                        AddPanelToTooltip().Initialize(ItemPropertyType.CorpseBonusItemsCount, "+" + perkParameter.IntVal);
                        break;
                    case "BIgnoreInfection":
                        AddPanelToTooltip().SetIcon("statuseffect_infectionEffect_immune").LocalizeName("tooltip.IgnoreInfection");
                        break;
                    case "BFixAllWounds":
                        AddPanelToTooltip().SetIcon("common_bandage").LocalizeName("tooltip.FixAllWounds");
                        break;
                    case "FThrowbackChance":
                        AddPanelToTooltip().SetIcon("common_throwback").LocalizeName("tooltip.ThrowbackChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FFixateAddedChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.HealSpecificWound, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPierce":
                        AddPanelToTooltip().SetIcon("damage_pierce").LocalizeName("ui.property.PierceChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FBatteryAmmoDamage":
                        AddPanelToTooltip().SetIcon("ammo_batterycells").LocalizeName("ui.property.BatteryAmmoDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IHeavyAmmoBleedDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.HeavyAmmoBleedDamage, string.Format("+{0}", perkParameter.IntVal));
                        break;
                    case "FElementalResists":
                        AddPanelToTooltip().Initialize(ItemPropertyType.ElementalResistPercent, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPhysicalResists":
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.PhysicalResistPercent").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FHealthPercentRegen":
                        AddPanelToTooltip().SetIcon("common_health").LocalizeName("tooltip.Regenerate").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FArmorPenetration":
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("ui.property.ArmorPenetration").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FAffectedQuasimorph":
                        AddPanelToTooltip().Initialize(ItemPropertyType.QmorphEffect, FormatHelper.To100Percent(perkParameter.FloatVal));
                        break;
                    case "FConversionChance":
                        AddPanelToTooltip().Initialize(ItemPropertyType.Conversion, FormatHelper.To100Percent(perkParameter.FloatVal));
                        break;
                    case "FPactCooldown":
                        AddPanelToTooltip().Initialize(ItemPropertyType.PactCooldown, FormatHelper.To100Percent(perkParameter.FloatVal));
                        break;
                    case "FPactDebuff":
                        AddPanelToTooltip().Initialize(ItemPropertyType.PactQmorphDebuff, FormatHelper.To100Percent(perkParameter.FloatVal));
                        break;
                    case "FShockMult":
                        AddPanelToTooltip().SetIcon("damage_shock").LocalizeName("ui.property.ShockEffect").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FBeamMult":
                        AddPanelToTooltip().Initialize(ItemPropertyType.BeamEffect, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FColdMult":
                        AddPanelToTooltip().Initialize(ItemPropertyType.ColdEffect, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IFoodRegen":
                        AddPanelToTooltip().Initialize(ItemPropertyType.FoodRegeneration, string.Format("+{0} {1}", perkParameter.IntVal, Localization.Get("ui.label.health")));
                        break;
                    case "IEnemyCount":
                        AddPanelToTooltip().Initialize(ItemPropertyType.EnemyCount, $"{perkParameter.IntVal}");
                        break;
                    case "IEnemyStunDuration":
                        AddPanelToTooltip().SetIcon("common_stun").LocalizeName("ui.property.StunDuration").SetValue(string.Format("{0} {1}", perkParameter.IntVal, Localization.Get("ui.label.turns")));
                        break;
                    case "FBurnChanceBonus":
                        AddPanelToTooltip().SetIcon("common_fire").LocalizeName("tooltip.BurnChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FNoiseSuppression":
                        AddPanelToTooltip().SetIcon("common_noise").LocalizeName("tooltip.NoiseSuppression").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, false));
                        break;
                    case "FIncomeDamage":
                        AddPanelToTooltip().Initialize(ItemPropertyType.IncomeDamage, FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IAddedPistolRange":
                        AddPanelToTooltip().SetIcon("common_distance").LocalizeName("tooltip.PistolAddedRange").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "IStarvStanceBonus":
                        AddPanelToTooltip().SetIcon("common_food").LocalizeName("tooltip.StarvStanceBonus").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "IAddedAP":
                        AddPanelToTooltip().SetIcon("common_action_points").LocalizeName("tooltip.AddedActionPoint").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "IPainRegen":
                        AddPanelToTooltip().SetIcon("common_pain").LocalizeName("tooltip.PainRegen").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "FRestoreAP":
                        AddPanelToTooltip().SetIcon("common_action_points").LocalizeName("tooltip.RestoreApChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, false));
                        break;
                    case "FExplStunChance":
                        AddPanelToTooltip().SetIcon("common_stun").LocalizeName("tooltip.ExplosionStunChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IExplStunDuration":
                        AddPanelToTooltip().SetIcon("common_time").LocalizeName("tooltip.ExplosionStunDuration").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "FMachineGunDamage":
                        AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("tooltip.MachineGunDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IPlacementRange":
                        AddPanelToTooltip().SetIcon("common_radius").LocalizeName("tooltip.PlacementRange").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "FFixateHumanAddedChance":
                        AddPanelToTooltip().SetIcon("common_health_regen").LocalizeName("tooltip.FixateHumanAddedChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FFixateCyborgAddedChance":
                        AddPanelToTooltip().SetIcon("common_health_regen").LocalizeName("tooltip.FixateCyborgAddedChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "BFixAllHumanWounds":
                        AddPanelToTooltip().SetIcon("common_bandage").LocalizeName("tooltip.FixAllHumanWounds");
                        break;
                    case "BFixAllCyborgWounds":
                        AddPanelToTooltip().SetIcon("common_bandage").LocalizeName("tooltip.FixAllCyborgWounds");
                        break;
                    case "FEquipmentWeight":
                        AddPanelToTooltip().SetIcon("common_weight").LocalizeName("tooltip.EquipmentWeight").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FEnergySaving":
                        AddPanelToTooltip().SetIcon("common_battery").LocalizeName("tooltip.EnergySaving").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, false));
                        break;
                    case "BBurnImmune":
                        AddPanelToTooltip().SetIcon("common_fire").LocalizeName("tooltip.BurnImmune");
                        break;
                    case "IScholarCraft":
                        AddPanelToTooltip().SetIcon("common_technology").LocalizeName("tooltip.ScholarCraft");
                        break;
                    case "IMedicalCraft":
                        AddPanelToTooltip().SetIcon("common_technology").LocalizeName("tooltip.MedicalCraft");
                        break;
                    case "BRevealingSignal":
                        AddPanelToTooltip().SetIcon("common_vision").LocalizeName("tooltip.RevealingSignal");
                        break;
                    case "IRevealRange":
                        AddPanelToTooltip().SetIcon("common_radius").LocalizeName("tooltip.RevealingRange").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "FHeavyAmmoDamage":
                        AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("tooltip.HeavyAmmoDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FMarksmanAccuracy":
                        AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.MarksmanAccuracy").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IOpticalRange":
                        AddPanelToTooltip().SetIcon("common_distance").LocalizeName("tooltip.OpticalRange").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "IPhysicalWoundAddedDamage":
                        AddPanelToTooltip().SetIcon("common_fist").LocalizeName("tooltip.PhysicalWoundAddedDamage").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "ICDRecovery":
                        AddPanelToTooltip().SetIcon("common_time_with_plus").LocalizeName("tooltip.CooldownRecovery").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "IGGKRadius":
                        AddPanelToTooltip().SetIcon("common_radius").LocalizeName("tooltip.GhostKillerRadius").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "FDamageStatusMult":
                        AddPanelToTooltip().SetIcon("common_fire").LocalizeName("tooltip.StatusDamageMult").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPoisonMult":
                        AddPanelToTooltip().SetIcon("damage_poison").LocalizeName("ui.property.PoisonEffect").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IPainExtraAPSkip":
                        AddPanelToTooltip().SetIcon("common_stun").LocalizeName("tooltip.ExtraApSkip").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "FProjectileExplosionChance":
                        AddPanelToTooltip().SetIcon("common_damage").LocalizeName("tooltip.ProjExplosionChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, false));
                        break;
                    case "IImplantRecovery":
                        AddPanelToTooltip().SetIcon("common_time_with_plus").LocalizeName("tooltip.ImplantRecovery").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "FAugResistBonusMult":
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.AugResistBonusMult").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FAugResistDebuffMult":
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.AugResistDebuffMult").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FAccuracyBonus":
                        AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.AccuracyBonus").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IThrowRangeBonus":
                        AddPanelToTooltip().SetIcon("common_throwrange").LocalizeName("tooltip.ThrowRangeBonus").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "FThrowCritChance":
                        AddPanelToTooltip().SetIcon("common_critchance").LocalizeName("tooltip.ThrowCritChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IMultiHit":
                        AddPanelToTooltip().SetIcon("common_strikerate").LocalizeName("tooltip.MultiHit").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "FHungerDamageMult":
                        AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("tooltip.HungerDamageMult").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "F9mm42AmmoDamage":
                        AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("tooltip.9mm42DamageBonus").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "F9mm42WoundChance":
                        AddPanelToTooltip().SetIcon("common_fist").LocalizeName("tooltip.9mm42WoundChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IAllyRegen":
                        AddPanelToTooltip().SetIcon("common_health_regen").LocalizeName("tooltip.AllyRegen").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "IAllyRegenDuration":
                        AddPanelToTooltip().SetIcon("common_time").LocalizeName("tooltip.AllyRegenDuration").SetValue(FormatHelper.ToInt(perkParameter.IntVal, false));
                        break;
                    case "FBarehandCritChance":
                        AddPanelToTooltip().SetIcon("common_critchance").LocalizeName("tooltip.BarehandCritChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FBarehandCritDmg":
                        AddPanelToTooltip().SetIcon("common_critdamage").LocalizeName("tooltip.BarehandCritDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "IAllyAddedAP":
                        AddPanelToTooltip().SetIcon("common_action_points").LocalizeName("tooltip.AllyAddedActionPoints").SetValue(FormatHelper.ToInt(perkParameter.IntVal, true));
                        break;
                    case "BDirectChannel":
                        AddPanelToTooltip().SetIcon("common_human").LocalizeName("tooltip.DirectChannel");
                        break;
                    case "FSymbiosisDamage":
                        AddPanelToTooltip().SetIcon("common_damage_bonus").LocalizeName("tooltip.SymbiosisDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FSymbiosisResists":
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.SymbiosisResists").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FCritDamage":
                        AddPanelToTooltip().SetIcon("common_critdamage").LocalizeName("tooltip.CritDamage").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "ICoverBlockBonus":
                        // This integer is stored in whole percent, so it is scaled by 0.01 before
                        // formatting. Example: 15 becomes 0.15 and is shown as 15%.
                        AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.CoverBlockBonus").SetValue(FormatHelper.To100Percent(perkParameter.IntVal * 0.01f, true));
                        break;
                    case "ICoverHitBonus":
                        AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.CoverHitBonus").SetValue(FormatHelper.To100Percent(perkParameter.IntVal * 0.01f, true));
                        break;
                    case "FLootCorpseItem":
                        AddPanelToTooltip().SetIcon("common_hand").LocalizeName("tooltip.LootCorpseBonus").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FLootStorageItem":
                        AddPanelToTooltip().SetIcon("common_items").LocalizeName("tooltip.LootStorageBonus").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FCyberCompDodge":
                        AddPanelToTooltip().SetIcon("common_dodge").LocalizeName("tooltip.DodgeByImplantChance").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FSandmanFalloff":
                        AddPanelToTooltip().SetIcon("common_accuracy").LocalizeName("tooltip.Falloff").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FSandmanScatter":
                        AddPanelToTooltip().SetIcon("common_scatterangle").LocalizeName("tooltip.ScatterAngle").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                    case "FPainDamageMult":
                        AddPanelToTooltip().SetIcon("common_pain").LocalizeName("tooltip.pain_modifier").SetValue(FormatHelper.To100Percent(perkParameter.FloatVal, true));
                        break;
                }
            }
        }

        /// <summary>
        /// The localization key depends on category. Normal wounds are keyed by damage type and
        /// slot nature, amputations share one key, and minor wounds use the minor variant. Fixated
        /// headers are yellow with the fixated icon, others light red, and a count appears only
        /// above 1, as "x2".
        /// </summary>
        private void AddWoundHeaderProperty(WoundCategory category, string slotNature, string dmgType, int cnt, bool fixated)
        {
            string wound = string.Empty;
            switch (category)
            {
                case WoundCategory.Normal:
                    wound = $"wound.{dmgType}.{slotNature}.name";
                    break;
                case WoundCategory.Amputation:
                    wound = "wound.amputation.name";
                    break;
                case WoundCategory.Minor:
                    wound = $"wound.minor.{dmgType}.{slotNature}.name";
                    break;
            }

            AddPanelToTooltip().SetIcon(fixated ? $"damage_{dmgType}_fixated" : $"damage_{dmgType}_red").LocalizeName(wound).SetValue(cnt > 1 ? $"x{cnt}" : string.Empty, false).SetNameColor(fixated ? Colors.Yellow : Colors.LightRed).SetValueColor(fixated ? Colors.Yellow : Colors.LightRed);
        }

        public TooltipProperty AddWoundEffectProperty(string woundEffectId, float value)
        {
            // The record is fetched with the second argument true. The icon is the record's
            // tooltip tag with a "_green" suffix, the name is AltGreen and the value light red.
            // The row is returned so callers can recolour or re-icon it.
            WoundEffectRecord record = Data.WoundEffects.GetRecord(woundEffectId, true);
            string woundEffectValue = FormatHelper.FormatValue(value, record.ValueFormat);
            return AddPanelToTooltip().SetIcon($"{record.TooltipIconTag}_green").LocalizeName($"woundeffect.{woundEffectId}.desc").SetNameColor(Colors.AltGreen).SetValue(woundEffectValue).SetValueColor(Colors.LightRed);
        }

        /// <summary>
        /// Shows bonus and penalty wound effects with all resist effects merged into one resist
        /// row. Bonus rows come first and penalty rows after. The merged resist row goes after the
        /// bonuses when its total is zero or more and after the penalties when negative.
        /// </summary>
        public void AddEffectsBlock(Dictionary<string, float> bonusEffects, Dictionary<string, float> penaltyEffects, bool offset, bool altGreen, bool ignoreMaxHealthDebuff = false)
        {
            bool GroupResist(Dictionary<string, float> dict, string effectId, float value)
            {
                // Effects whose id starts with "resist_" and that map to a damage type are summed
                // per damage type into the shared grouping. Any other effect returns false and is
                // listed as a normal row instead.
                if (!effectId.StartsWith("resist_"))
                {
                    return false;
                }

                string woundEffect = FormatHelper.GetDamageTypeFromWoundEffect(effectId);
                if (!string.IsNullOrEmpty(woundEffect))
                {
                    if (!dict.TryAdd(woundEffect, value))
                    {
                        dict[woundEffect] += value;
                    }
                    return true;
                }

                return false;
            }

            var groupedResists = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();

            void DrawResists(int resistsSum)
            {
                // The summary row shows the rounded total, in green when altGreen and in light red
                // with the red shield when negative. With offset, the row and the icon row below
                // are indented 15 units.
                AddPanelToTooltip().SetIcon("common_shield").LocalizeName("tooltip.Resistances").SetValue(resistsSum.ToString()).If(altGreen, p => p.SetNameColor(Colors.AltGreen).SetIcon("common_shield_green")).If(resistsSum < 0, p => p.SetTextColor(Colors.LightRed).SetIcon("common_shield_red")).If(offset, p => p.OffsetRight(15));

                BeginResistsBlock();
                if (offset)
                {
                    OffsetLeftResistsBlock(15);
                }

                // One icon per damage type that has exactly one resist type, showing 0 when that
                // type received nothing. The icon row therefore always has the same set of slots.
                foreach (DamageTypeRecord record in Data.DamageTypes.Records)
                {
                    if (record.ResistTypes.Count == 1)
                    {
                        var resistType = record.ResistTypes[0];
                        if (groupedResists.TryGetValue(resistType, out float value))
                        {
                            AddResist(resistType, value);
                        }
                        else
                        {
                            AddResist(resistType, 0f);
                        }
                    }
                }

                EndResistsBlock();
            }

            var resultBonusEffects = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();
            var resultPenaltyEffects = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();

            foreach (KeyValuePair<string, float> keyValuePair in bonusEffects)
            {
                if (!GroupResist(groupedResists, keyValuePair.Key, keyValuePair.Value) && !resultBonusEffects.TryAdd(keyValuePair.Key, keyValuePair.Value))
                {
                    resultBonusEffects[keyValuePair.Key] += keyValuePair.Value;
                }
            }

            foreach (KeyValuePair<string, float> keyValuePair in penaltyEffects)
            {
                if (!GroupResist(groupedResists, keyValuePair.Key, keyValuePair.Value))
                {
                    // With ignoreMaxHealthDebuff the "max_health" penalty is dropped entirely,
                    // after resist grouping had its chance.
                    if (ignoreMaxHealthDebuff && keyValuePair.Key == "max_health")
                    {
                        continue;
                    }

                    if (!resultPenaltyEffects.TryAdd(keyValuePair.Key, keyValuePair.Value))
                    {
                        resultPenaltyEffects[keyValuePair.Key] += keyValuePair.Value;
                    }
                }
            }

            foreach (KeyValuePair<string, float> keyValuePair in resultBonusEffects)
            {
                WoundEffectRecord woundEffectRecord = Data.WoundEffects.GetRecord(keyValuePair.Key, true);
                // Bonus rows get white values. Unless altGreen, they use the plain icon tag
                // without suffix and a Green name instead of the AltGreen default.
                AddWoundEffectProperty(keyValuePair.Key, keyValuePair.Value).SetValueColor(Colors.White).If(!altGreen, p => p.SetIcon(woundEffectRecord.TooltipIconTag ?? "").SetNameColor(Colors.Green)).If(offset, p => p.OffsetRight(15));
            }

            // The total is rounded once. Example: +3 and -5 give -2, so the resist row is drawn
            // after the penalties with red styling. Nothing is drawn when no resist effects were
            // grouped.
            int resistsSum = Mathf.RoundToInt(groupedResists.Sum(kvp => kvp.Value));
            if (resistsSum >= 0 && groupedResists.Count > 0)
            {
                DrawResists(resistsSum);
            }

            foreach (KeyValuePair<string, float> keyValuePair in resultPenaltyEffects)
            {
                WoundEffectRecord woundEffectRecord = Data.WoundEffects.GetRecord(keyValuePair.Key, true);
                AddWoundEffectProperty(keyValuePair.Key, keyValuePair.Value).SetIcon($"{woundEffectRecord.TooltipIconTag}_red").SetTextColor(Colors.LightRed).If(offset, p => p.OffsetRight(15));
            }

            if (resistsSum < 0 && groupedResists.Count > 0)
            {
                DrawResists(resistsSum);
            }

            CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(groupedResists);
            CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(resultBonusEffects);
            CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(resultPenaltyEffects);
        }
    }
}
