/*
 * Shows one mercenary's augmentation screen: body-part wound slots, a character picture and a
 * scrollable list of derived combat stats, on top of the ship-cargo screen it inherits. Configure
 * stores the mercenary, adjusts the item factory and cleans up cargo and inventory storages, then
 * runs the base setup. OnEnable and RefreshView both repaint the wound slots and stats from the
 * mercenary's creature data. Clicking a wound slot that holds an augmentation or implants opens a
 * context menu beside it with the matching removal commands.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false)]
    public class AugmentationScreen : ScreenWithShipCargo
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private Image _levelIcon;
        [SerializeField] private ScrollRect _statsScrollRect;
        [SerializeField] private RankTooltipHandler _rankTooltipHandler;
        [SerializeField] private TMPro.TextMeshProUGUI _exp;
        [SerializeField] private TMPro.TextMeshProUGUI _mercName;
        [SerializeField] private TMPro.TextMeshProUGUI _mercClass;
        [SerializeField] private TMPro.TextMeshProUGUI _healthPoints;
        [SerializeField] private TMPro.TextMeshProUGUI _painThreshold;
        [SerializeField] private TMPro.TextMeshProUGUI _starvationLimit;
        [SerializeField] private TMPro.TextMeshProUGUI _basicRangeAccuracy;
        [SerializeField] private TMPro.TextMeshProUGUI _visionDistance;
        [SerializeField] private TMPro.TextMeshProUGUI _weaponsDamage;
        [SerializeField] private TMPro.TextMeshProUGUI _meleeCritChance;
        [SerializeField] private TMPro.TextMeshProUGUI _hitChance;
        [SerializeField] private TMPro.TextMeshProUGUI _handsDamage;
        [SerializeField] private TMPro.TextMeshProUGUI _meleeBoost;
        [SerializeField] private TMPro.TextMeshProUGUI _dodgeChance;
        [SerializeField] private TMPro.TextMeshProUGUI _inflictWoundChance;
        [SerializeField] private TMPro.TextMeshProUGUI _receiveWoundChance;
        [SerializeField] private Image _inflictWoundIcon;
        [SerializeField] private Image _receiveWoundIcon;
        [SerializeField] private Image _characterImage;
        [SerializeField] private List<WoundSlot> _woundSlots;
        [SerializeField] private Sprite _maleSprite;
        [SerializeField] private Sprite _femaleSprite;

        /// <summary>
        /// Scratch lists reused by InitWoundSlot for every slot, which avoids allocating new lists
        /// on each refresh.
        /// </summary>
        private readonly List<BodyPartWound> _woundsCache = new List<BodyPartWound>();
        private readonly List<ImplicitAugEffect> _implicitCache = new List<ImplicitAugEffect>();

        private bool _isAmputationMode;
        private BasePickupItem _amputationItem;
        private WoundSlot _selectedWoundSlot;

        protected override bool AllowAugmentation => true;

        /// <summary>
        /// Must run before the screen is enabled, because OnEnable reads _merc straight away to
        /// pick the portrait and fill the slots.
        /// </summary>
        public void Configure(Mercenary mercenary)
        {
            _merc = mercenary;
            // The factory's stack bonus and durability multipliers are switched to this
            // mercenary's values before any storage below is touched.
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(mercenary.CreatureData.ConsumablesStackBonus);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(mercenary.CreatureData.WeaponDurabilityMult);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(mercenary.CreatureData.ArmorDurabilityMult);
            mercenary.CreatureData.Inventory.InitializeItemsOnFloor(this);
            // Ship cargo storages get both stack-count and durability fixes, while the mercenary's
            // own inventory slots below get only the durability fix.
            foreach (var storage in _magnumCargo.ShipCargo)
            {
                ItemInteractionSystem.FixStacksCount(storage);
                ItemInteractionSystem.FixItemDurability(storage);
            }

            foreach (var storage in _merc.CreatureData.Inventory.Slots)
            {
                ItemInteractionSystem.FixItemDurability(storage);
            }

            ItemInteractionSystem.FixStacksCount(_magnumCargo.RecyclingStorage);
            ItemInteractionSystem.FixItemDurability(_magnumCargo.RecyclingStorage);
            base.Configure();
            // Clears the drag system's control-click handler after the base setup has run.
            UI.Drag.SetControlClickCallback(null);
        }

        /// <summary>
        /// Repaints the base view first, then this screen's wound slots and stats, so all three
        /// reflect the same state.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();
            RefreshWoundSlots();
            RefreshStats();
        }

        protected override void Awake()
        {
            base.Awake();
            _backButton.OnClick += BackButtonOnClick;
            foreach (var slot in _woundSlots)
            {
                slot.OnClicked += WoundSlotOnClicked;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            InitCharacterImg(_merc.CreatureData.Gender);
            RefreshWoundSlots();
            RefreshStats();
        }

        /// <summary>
        /// Each slot collects its own wounds and implicit effects through InitWoundSlot. The
        /// hasWound flag is accumulated across all slots.
        /// </summary>
        private void RefreshWoundSlots()
        {
            var hasWound = false;
            foreach (var slot in _woundSlots)
            {
                InitWoundSlot(slot, _merc.CreatureData.Gender, ref hasWound);
            }
        }

        /// <summary>
        /// Reads every value fresh from the creature data on each call, so stats follow any
        /// augmentation change once the screen is refreshed.
        /// </summary>
        private void RefreshStats()
        {
            var creatureData = _merc.CreatureData;
            // The rank icon comes from the perk record's content descriptor, looked up by the
            // mercenary's rank perk id.
            var rankPerkDescriptor = Data.Perks.GetRecord(creatureData.RankPerk.PerkId).ContentDescriptor as PerkDescriptor;
            var starvationEffect = creatureData.EffectsController.First<StarvationEffect>();
            
            PainThreshold painThreshold = creatureData.EffectsController.First<PainThreshold>();

            _levelIcon.sprite = rankPerkDescriptor.Icon;
            _levelIcon.SetNativeSizeX100();
            _mercName.text = Localization.Get($"spec.{_merc.ProfileId}.name");
            // A mercenary with no class id (null or empty) gets the generic no-class label instead
            // of a class name lookup.
            _mercClass.text = string.IsNullOrEmpty(_merc.MercClassId) ? Localization.Get("ui.label.noclass") : Localization.Get($"class.{_merc.MercClassId}.name");
            _rankTooltipHandler.Initialize(_merc);
            Localization.ActualizeFontAndSize(_mercName);
            Localization.ActualizeFontAndSize(_mercClass);
            // Shows perks spent against the maximum, e.g. "2/5".
            _exp.text = $"{creatureData.UpgradePerksCount}/{creatureData.MaxUpgradePerksCount}";
            _healthPoints.text = $"{creatureData.Health.MaxValue}";
            _painThreshold.text = $"{painThreshold.MaxLevel}";
            _starvationLimit.text = $"{starvationEffect.MaxLevel}";
            _basicRangeAccuracy.text = FormatHelper.To100Percent(creatureData.GetRangeAccuracyNorm());
            _visionDistance.text = $"{creatureData.GetLosLevel()}";
            _weaponsDamage.text = FormatHelper.To100Percent(creatureData.GetTotalPerkRangeDamageBonus(), true);
            _hitChance.text = FormatHelper.To100Percent(creatureData.GetMeleeAccuracyNorm());
            // Hand damage is the base melee range times the overall melee multiplier, each end
            // rounded separately. For min 3, max 5 and multiplier 1.5 this gives 4.5 and 7.5.
            // Mathf.RoundToInt rounds halves to the even integer, giving 4 and 8, so the label
            // reads "4 - 8".
            var handMinDamage = Mathf.RoundToInt(creatureData.MeleeDamage.minDmg * creatureData.OverallMeleeDamageMult());
            var handMaxDamage = Mathf.RoundToInt(creatureData.MeleeDamage.maxDmg * creatureData.OverallMeleeDamageMult());
            _handsDamage.text = $"{handMinDamage}" + " - " + $"{handMaxDamage}";
            _meleeBoost.text = FormatHelper.To100Percent(creatureData.GetTotalPerkMeleeDamageBonus(), true);
            _meleeCritChance.text = FormatHelper.To100Percent(creatureData.GetFinalMeleeCritChance());
            _dodgeChance.text = FormatHelper.To100Percent(creatureData.GetDodge(1f));
            _inflictWoundChance.text = FormatHelper.To100Percent(WoundSystem.CalculateWoundAttackChance(creatureData), true);
            _receiveWoundChance.text = FormatHelper.To100Percent(WoundSystem.CalculateWoundReceiveChance(creatureData), true);
            _inflictWoundIcon.sprite = Data.TooltipIcons.GetSpriteByTag("common_damage_bonus");
            _inflictWoundIcon.SetNativeSize();
            _receiveWoundIcon.sprite = Data.TooltipIcons.GetSpriteByTag("common_shield");
            _receiveWoundIcon.SetNativeSize();
            // A normalized position of (0, 1) is the top of the scroll area, so the stats list is
            // scrolled back to its start on every refresh.
            _statsScrollRect.normalizedPosition = Vector2.up;
        }

        /// <summary>
        /// Walks every effect on the mercenary once and keeps the wounds and implicit augmentation
        /// effects whose slot position matches this slot's type. Both caches are cleared first, so
        /// their contents only ever describe the slot being initialized. An effect can match both
        /// checks independently.
        /// </summary>
        private void InitWoundSlot(WoundSlot slot, Gender playerGender, ref bool hasWound)
        {
            _woundsCache.Clear();
            _implicitCache.Clear();

            foreach (var effect in _merc.CreatureData.EffectsController)
            {
                if (effect is BodyPartWound bodyPartWound && bodyPartWound.SlotPositionType == slot.WoundSlotType)
                {
                    _woundsCache.Add(bodyPartWound);
                }

                if (effect is ImplicitAugEffect implicitAug && implicitAug.WoundSlotPosition == slot.WoundSlotType)
                {
                    _implicitCache.Add(implicitAug);
                }
            }

            // The flag is OR-ed, so it only turns on and stays on once any slot has a wound.
            hasWound |= _woundsCache.Count > 0;
            slot.Initialize(_woundsCache, _implicitCache, playerGender, _merc.CreatureData, true);
        }

        private void InitCharacterImg(Gender gender)
        {
            // Any gender other than Male falls back to the female sprite.
            _characterImage.sprite = gender == Gender.Male ? _maleSprite : _femaleSprite;
            _characterImage.SetNativeSize();
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount) => UI.Back(true);

        /// <summary>
        /// Does nothing for a slot that has neither an augmentation entry nor installed implants.
        /// Otherwise it adds one command per present kind to the shared context menu and shows it
        /// centred on the slot. For example, a slot with an augmentation and no implants gets only
        /// the RemoveAugmentation entry.
        /// </summary>
        private void WoundSlotOnClicked(WoundSlot slot)
        {
            var woundSlotId = slot.WoundSlotId;
            var creatureData = _merc.CreatureData;
            var containsAugmentation = creatureData.AugmentationMap.ContainsKey(woundSlotId);
            var hasImplants = AugmentationSystem.HasImplantsInstalled(creatureData, woundSlotId);

            if (!containsAugmentation && !hasImplants)
            {
                return;
            }

            var cmdCount = 0;
            var contextMenu = UI.Get<CommonContextMenu>();
            // Remembers which slot opened the menu, so the chosen command can be applied to it
            // later.
            _contextMenuWoundSlot = slot;

            if (containsAugmentation)
            {
                LocalAdd(ContextMenuCommand.RemoveAugmentation);
            }

            if (hasImplants)
            {
                LocalAdd(ContextMenuCommand.RemoveImplants);
            }

            if (cmdCount > 0)
            {
                UI.Chain<CommonContextMenu>()
                    .Show(true)
                    .SetBackgroundOrder(-1)
                    .SetBackOnBackgroundClick(true)
                    .Invoke((v) => v.SnapToPosition(UnityHelper.GetCenterPosition(slot.transform)));
            }

            // The label key uses the enum member's name, e.g. "ui.context.RemoveImplants", and the
            // command's integer value is passed as its id.
            void LocalAdd(ContextMenuCommand command)
            {
                cmdCount++;
                contextMenu.SetupCommand(Localization.Get($"ui.context.{command}"), (int)command);
            }
        }
    }
}
