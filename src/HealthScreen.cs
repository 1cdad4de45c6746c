/*
 * Shows the player's health in the dungeon. OnEnable reads the player's effects to fill the health
 * bar, wound slots and nutrition, regen and pain labels. The heal supply window stays on only when
 * some slot has a wound and the inventory can be used. Medkit use has two steps.
 * StartApplyMedkitMode stores the item, mode and turn flag and changes the cursor. A later
 * wound-slot click then acts by mode: fixate, amputate or heal. StopMedkitMode clears the state on
 * right click, disable, close or a successful use. A successful use refreshes the HUD, re-enables
 * this screen and may end the player's turn.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class HealthScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private HealSupplyWindow _healSupplyWindow;
        [SerializeField] private Image _characterImage;
        [SerializeField] private List<WoundSlot> _woundSlots;
        [SerializeField] private Sprite _maleSprite;
        [SerializeField] private Sprite _femaleSprite;
        [SerializeField] private PlayerHealthBar _healthBar;
        [SerializeField] private TextMeshProUGUI _starvationRegenLabel;
        [SerializeField] private TextMeshProUGUI _nutLabel;
        [SerializeField] private TextMeshProUGUI _painThresholdLabel;
        [SerializeField] private PainThresholdPanel _painThresholdPanel;
        [SerializeField] private CommonButton _closeBtn;

        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly QmorphosController _qmorphosController;
        [Inject] private readonly TurnController _turn;
        [Inject] private readonly TurnMetadata _turnMetadata;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly Statistics _statistics;
        [Inject] private readonly MagnumProgression _magnumSpaceship;

        /// <summary>
        /// Gates WoundSlotOnClicked. Start sets it together with `_medkitMode`, `_medkitItem` and
        /// `_spendTurnWhenFixWound`; Stop clears only this flag and the item, so mode and turn flag
        /// keep their last values until the next start.
        /// </summary>
        private bool IsApplyMedkitMode { get; set; }

        private ApplyMedkitMode _medkitMode;

        /// <summary>
        /// Amputate shows the amputation cursor and every other mode shows the heal cursor.
        /// `spendTurn` decides whether a successful use ends the player's turn.
        /// </summary>
        public void StartApplyMedkitMode(BasePickupItem item, ApplyMedkitMode medkitMode, bool spendTurn)
        {
            if (medkitMode == ApplyMedkitMode.Amputate)
            {
                UI.Cursor.MakeAmputation();
            }
            else
            {
                UI.Cursor.MakeHeal();
            }
            _medkitMode = medkitMode;
            IsApplyMedkitMode = true;
            _medkitItem = item;
            _spendTurnWhenFixWound = spendTurn;
        }

        private BasePickupItem _medkitItem;
        private bool _spendTurnWhenFixWound;

        /// <summary>
        /// This screen never asks to interrupt on its own; only the HUD's screen hotkey handling
        /// can set the flag through the ref.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;

            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        private void Awake()
        {
            _closeBtn.OnClick += CloseBtnOnClick;
            _healSupplyWindow.ApplyItem += HealSupplyWindowOnApplyItem;
            foreach (var woundSlot in _woundSlots)
            {
                woundSlot.OnClicked += WoundSlotOnClicked;
            }
        }

        /// <summary>
        /// Both lists are reused and cleared for each slot in InitWoundSlot, so filling the slots
        /// adds no new lists.
        /// </summary>
        private readonly List<BodyPartWound> _woundsCache = new List<BodyPartWound>();
        private readonly List<ImplicitAugEffect> _implicitCache = new List<ImplicitAugEffect>();

        private void OnEnable()
        {
            var player = _creatures.Player;
            // Both effects are dereferenced below without a null check, so the player must carry a
            // StarvationEffect and a PainThreshold.
            var starvationEffect = player.CreatureData.EffectsController.First<StarvationEffect>();
            var painThreshold = player.CreatureData.EffectsController.First<PainThreshold>();
            _healthBar.Refresh(player.CreatureData.Health);
            InitCharacterImg(player.CreatureData.Gender);
            var hasWound = false;
            foreach (var woundSlot in _woundSlots)
            {
                InitWoundSlot(woundSlot, player.CreatureData.Gender, ref hasWound);
            }
            
            var weightDrain = player.CreatureData.GetItemsWeightSatietyDrain();
            var starvFlatBonus = player.CreatureData.GetStarvFlatBonus();
            // The inner sum is capped at -1 before the multiplier. For example, a sum of -3 with
            // Mult 1.5 gives -4.5, which floors to -5; a sum of 0 still becomes -1 × Mult.
            var starvingRegen = Mathf.FloorToInt(Mathf.Min(-1 ,starvationEffect.Delta + weightDrain - starvFlatBonus) * starvationEffect.Mult);
            _nutLabel.text = $"<color=#81B57A>{starvationEffect.CurrentLevel}</color>/{starvationEffect.MaxLevel} {FormatHelper.WrapInColor(starvingRegen.ToString(), Colors.LightRed)}";
            
            // Passive regen from wound effects is rounded and added to the starvation regen. For
            // example, 1 + 0.6 gives 1 + 1 = 2. A non-negative total gets a plus prefix in white,
            // and a negative one is shown in light red.
            var regen = starvationEffect.CalcRegen();
            var passiveRegen = player.CreatureData.EffectsController.SumEffectsValue<WoundEffectPassiveRegen>(w => w.Value);
            regen += Mathf.RoundToInt(passiveRegen);
            _starvationRegenLabel.text = regen >= 0
                ? $"{FormatHelper.WrapInColor(FormatHelper.AddPlusPrefix(regen), Colors.White)} {Localization.Get("ui.label.health")}/{Localization.Get("ui.label.turns")}"
                : $"{FormatHelper.WrapInColor(regen.ToString(), Colors.LightRed)} {Localization.Get("ui.label.health")}/{Localization.Get("ui.label.turns")}";


            // Shows the current over the max pain level, followed by the negated pain Delta.
            _painThresholdLabel.text = $"{painThreshold.CurrentLevel}{FormatHelper.WrapInColor($"/{painThreshold.MaxLevel}", Colors.White)} {-painThreshold.Delta}";
            _painThresholdPanel.Initialize(painThreshold);
            // The reason `CanUseInventory` returns through its out parameter is discarded; only
            // its yes/no answer matters here.
            if (hasWound && PlayerInteractionSystem.CanUseInventory(_creatures, out _))
            {
                _healSupplyWindow.Initialize(player.CreatureData.Inventory, HealSupplyWindow.FilterMode.MedkitsWithFixation);
            }
            else
            {
                _healSupplyWindow.gameObject.SetActive(false);
            }

        }



        private void OnDisable()
        {
            StopMedkitMode();
        }

        private void Update()
        {
            // A right click cancels medkit mode at any time while the screen is active.
            if (Input.GetMouseButtonDown(1))
            {
                StopMedkitMode();
            }
        }

        private void StopMedkitMode()
        {
            _healSupplyWindow.CancelSupplySelection();
            UI.Cursor.MakeNormal();
            IsApplyMedkitMode = false;
            _medkitItem = null;
        }

        /// <summary>
        /// Only when the player's turn can be processed does choosing a supply start Fixate mode
        /// with the turn spent. Navigation then jumps to the first slot that still has wounds to
        /// fixate, if any.
        /// </summary>
        private void HealSupplyWindowOnApplyItem(BasePickupItem item)
        {
            if (TurnSystem.CanProcessPlayerTurn(_turn, _turnMetadata, _creatures))
            {
                StartApplyMedkitMode(item, ApplyMedkitMode.Fixate, true);
                var firstSlot = _woundSlots.FirstOrDefault(f => f.HasWoundsToFixate);
                if (firstSlot != null)
                {
                    UI.Navigation.Select(firstSlot);
                }
            }
        }

        /// <summary>
        /// The tooltip is hidden and medkit mode stopped before leaving, so the cursor returns to
        /// normal.
        /// </summary>
        private void CloseBtnOnClick(CommonButton arg1, int arg2)
        {
            TooltipFactory.Instance.HideTooltip();
            StopMedkitMode();
            UI.BackToDefault();
        }

        /// <summary>
        /// Scans all player effects and collects the wounds and implicit augmentation effects whose
        /// slot position matches this slot.
        /// </summary>
        private void InitWoundSlot(WoundSlot slot, Gender playerGender, ref bool hasWound)
        {
            _woundsCache.Clear();
            _implicitCache.Clear();
            foreach (var effect in _creatures.Player.CreatureData.EffectsController)
            {
                if (effect is BodyPartWound woundEffect && woundEffect.SlotPositionType == slot.WoundSlotType)
                {
                    _woundsCache.Add(woundEffect);
                }

                if (effect is ImplicitAugEffect implicitEffect && implicitEffect.WoundSlotPosition == slot.WoundSlotType)
                {
                    _implicitCache.Add(implicitEffect);
                }
            }

            // `hasWound` is OR-accumulated across slots, so one wounded slot is enough to set it
            // true.
            hasWound |= _woundsCache.Count > 0;
            slot.Initialize(_woundsCache, _implicitCache, playerGender, _creatures.Player.CreatureData);
        }

        private void InitCharacterImg(Gender gender)
        {
            _characterImage.sprite = gender == Gender.Male ? _maleSprite : _femaleSprite;
            _characterImage.SetNativeSize();
        }

        private void WoundSlotOnClicked(WoundSlot slot)
        {
            if (IsApplyMedkitMode == false)
            {
                return;
            }
            var usedMedicine = false;
            // Each mode returns whether the medicine was used; a false result leaves medkit mode
            // on so another slot can be clicked.
            switch (_medkitMode)
            {
                case ApplyMedkitMode.Fixate:
                    usedMedicine = ProcessFixateMedkitMode(slot);
                    break;
                case ApplyMedkitMode.Amputate:
                    // For amputation the held item is read as a weapon: its default ammo gives the
                    // damage type, and the player's effects give the summed implant drop chance.
                    var data = _medkitItem.Record<WeaponRecord>();
                    var breakable = _medkitItem.Comp<BreakableItemComponent>(); 
                    var ammoData = Data.Items.GetSimpleRecord<AmmoRecord>(data.DefaultAmmoId);
                    var woundSlotType =
                        WoundSystem.GetWoundSlotBySlotType(_creatures.Player.CreatureData.WoundSlotMap,
                            slot.WoundSlotType);
                    
                    var implantChance = _creatures.Player.CreatureData.EffectsController
                        .SumEffectsValue<WoundEffectImplantDropChance>(w => w.Value);

                    usedMedicine = AmputationSystem.Amputate(_magnumSpaceship, _mapRenderer, _mapGrid, _itemsOnFloor, _creatures.Player,
                        woundSlotType, ammoData.DmgType, implantChance);

                    if (usedMedicine)
                    {
                        // A successful amputation wears the item by 1 when it has a breakable
                        // component. It also counts as AmputationSelf, which the game-over
                        // statistics add into amputations received.
                        breakable?.Break(1);
                        _statistics.IncreaseStatistic(StatisticType.AmputationSelf, 1);
                        SoundController.Instance.PlayUiSound(SoundsStorage.Instance.Amputation, false);
                    }
                    break;
                case ApplyMedkitMode.HealWoundsInSlot:
                    // Amputated limbs are refused before any healing is attempted, thanks to the
                    // short-circuit.
                    usedMedicine = slot.IsAmputatedLimb == false && ProcessHealMedkitMode(slot);
                    break;
                default:
                    break;
            }

            if (usedMedicine == false)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack, false);
                return;
            }
            

            // After a use, the HUD's vest and health views are refreshed and this screen is
            // re-enabled through the UI chain before the mode stops.
            UI.Get<DungeonHudScreen>().RefreshVest();
            UI.Get<DungeonHudScreen>().RefreshHealth();
            UI.Chain<HealthScreen>()
                .ReEnable();

            StopMedkitMode();
            if (UI.IsShowing<HealthScreen>())
            {
                // The slot tooltip is switched off and on so it shows again for the slot's changed
                // state.
                slot.SetTooltip(false);
                slot.SetTooltip(true);
            }

            TooltipFactory.Instance.MakeTooltipFinalFade();
            // The turn ends only when the mode was started with spendTurn, as the supply window
            // path does.
            if (_spendTurnWhenFixWound)
            {
                PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
            }
        }

        /// <summary>
        /// Fails without side effects when the slot has nothing to fixate, or the item is not
        /// fixation medicine, or the medicine's nature types lack the slot's nature. Otherwise it
        /// fixates every unfixated wound in the slot, rolls status effects, shifts effect
        /// progressions, applies heal coefficients, plays a sound, applies side effects and
        /// consumes the item.
        /// </summary>
        private bool ProcessFixateMedkitMode(WoundSlot slot)
        {
            if (slot.HasWoundsToFixate == false)
            {
                return false;
            }
            
            var fixationMedicine = _medkitItem.Record<FixationMedicineRecord>();
            if (fixationMedicine == null || fixationMedicine.NatureTypes.Contains(slot.WoundSlotNature) == false)
            {
                return false;
            }
            foreach (var wound in slot.BodyPartWounds)
            {
                if (wound.IsFixated)
                {
                    continue;
                }
                wound.Fixate();
            }

            var fixationMedicineDescriptor = _medkitItem.View<FixationMedicineDescriptor>();
            
            if (fixationMedicine.EffectChance.Count > 0)
            {
                foreach (var kv in fixationMedicine.EffectChance)
                {
                    // Effects the player or slot ignores are skipped. Keys ending in "Addiction"
                    // raise the eating-addictives perk action and add the player's addiction
                    // chance bonus to the roll.
                    var chance = kv.Value;
                    if (StatusEffectsSystem.ShouldIgnoreStatusEffect(_creatures.Player.CreatureData, kv.Key,
                            Data.WoundSlots.GetRecord(slot.WoundSlotId)))
                    {
                        continue;
                    }
                    var isAddiction = kv.Key.EndsWith("Addiction");
                    if (isAddiction)
                    {
                        _creatures.Player.RaisePerkAction(PerkLevelUpActionType.EatingAddictives);
                        chance += _creatures.Player.CreatureData.GetAddictionChanceBonus();
                    }
                    StatusEffectsSystem.TryApplyStatusEffectOnUse(kv.Key, chance, _creatures.Player);
                }
            }

            if (fixationMedicine.EffectProgression.Count > 0)
            {
                foreach (var kv in fixationMedicine.EffectProgression)
                {
                    // An infection increase is skipped for players who ignore infection, but a
                    // zero or negative infection change still applies.
                    if (kv.Key == "infectionEffect" && kv.Value > 0 &&
                        _creatures.Player.CreatureData.IgnoreInfection)
                    {
                        continue;
                    }

                    StatusEffectsSystem.ChangeProgressionLevel(kv.Key, kv.Value,
                        _creatures.Player.CreatureData.EffectsController);
                }
            }

            // Runs over all player effects again, so both the wounds just fixated and ones already
            // fixated in this slot get coefficients.
            foreach (var effect in _creatures.Player.CreatureData.EffectsController)
            {
                if (effect is BodyPartWound wound && wound.SlotPositionType == slot.WoundSlotType && wound.IsFixated)
                {
                    var maxChance = 0f;
                    // An "all" entry overrides per-damage-type chances. With {"all": 0.3, X: 0.8},
                    // a wound of type X gets 0.3; without either key the chance is 0.
                    maxChance = fixationMedicine.HealWoundChances.TryGetValue("all", out var maxV)
                        ? maxV
                        : fixationMedicine.HealWoundChances.TryGetValue(wound.DmgType, out var wc)
                            ? wc
                            : 0f;
                    
                    wound.ApplyCoefs(maxChance, fixationMedicine.FixResolutionTurns);
                }
            }

            if (fixationMedicineDescriptor != null && fixationMedicineDescriptor.UseSound != null)
            {
                SoundController.Instance.PlayUiSound(fixationMedicineDescriptor.UseSound);
            }
            else
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.UseMedkit);
            }
            // Side effects read the medicine record from `_medkitItem`, so they run before
            // ConsumeItem.
            ProcessMedkitSideEffects();
            ItemInteractionSystem.ConsumeItem(_medkitItem);
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            UI.Get<DungeonHudScreen>().Effects.RefreshBodyPartWoundView();
            return true;
        }

        /// <summary>
        /// Requires `_medkitItem` to hold a FixationMedicineRecord, which both callers have already
        /// checked. Health regen is added only when HealthValue is above 0 and no consume-regen
        /// wound effect is present. Qmorphos shifts by the signed value. Negative pain adds a
        /// blocker and positive pain an amplifier, each lasting FixResolutionTurns.
        /// </summary>
        private void ProcessMedkitSideEffects()
        {
            var medkitFixation = _medkitItem.Record<FixationMedicineRecord>();
            if (!_creatures.Player.CreatureData.EffectsController.HasAnyEffect<WoundEffectConsumeRegen>() &&
                medkitFixation.HealthValue > 0)
            {
                _creatures.Player.CreatureData.EffectsController.Add(
                    new HealthRegenEffect(medkitFixation.HealthValue, medkitFixation.FixResolutionTurns));
            }

            if (medkitFixation.QmorphosValue != 0)
            {
                var qValue = medkitFixation.QmorphosValue;
                _qmorphosController.QmorphosValue += qValue;
            }

            if (medkitFixation.PainValue != 0)
            {
                if (medkitFixation.PainValue < 0)
                {
                    _creatures.Player.CreatureData.EffectsController.Add(new PainBlockerEffect(medkitFixation.PainValue,
                        medkitFixation.FixResolutionTurns), true);
                }
                else
                {
                    _creatures.Player.CreatureData.EffectsController.Add(
                        new PainAmplifierEffect(medkitFixation.PainValue, medkitFixation.FixResolutionTurns), true);
                }
            }
        }

        /// <summary>
        /// Heals every wound in the slot. Each wound's sub-wound ids and its own id are collected
        /// and removed only after the loop, so removal does not happen while the slot's wounds are
        /// walked. For example, two wounds, one with 2 sub-wounds, remove 4 ids. An empty slot
        /// returns false.
        /// </summary>
        private bool ProcessHealMedkitMode(WoundSlot slot)
        {
            var removingIds = new List<int>();
            foreach (var wound in slot.BodyPartWounds)
            {
                wound.HealWound(_creatures.Player.CreatureData);
                foreach (var subWoundId in wound.SubWounds)
                {
                    removingIds.Add(subWoundId);
                }

                removingIds.Add(wound.ID);
            }
            
            if (removingIds.Count == 0)
            {
                return false;
            }

            foreach (var removingId in removingIds)
            {
                _creatures.Player.CreatureData.EffectsController.Remove(removingId);
            }

            var woundSlotType =
                WoundSystem.GetWoundSlotBySlotType(_creatures.Player.CreatureData.WoundSlotMap,
                    slot.WoundSlotType);
            
            // Bonus effects for the slot are reapplied after the wound effects are gone.
            AugmentationSystem.ReapplyBonusEffects(_creatures.Player.CreatureData, woundSlotType);
            
            var fixationMedicine = _medkitItem.Record<FixationMedicineRecord>();
            var fixationMedicineDescriptor = _medkitItem.View<FixationMedicineDescriptor>();
            // Without fixation medicine the wounds are still healed and true is returned, but no
            // sound plays, no side effects apply and the stack is not reduced.
            if (fixationMedicine != null)
            {
                if (fixationMedicineDescriptor != null && fixationMedicineDescriptor.UseSound != null)
                {
                    SoundController.Instance.PlayUiSound(fixationMedicineDescriptor.UseSound);
                }
                else
                {
                    SoundController.Instance.PlayUiSound(SoundsStorage.Instance.UseMedkit);
                }

                ProcessMedkitSideEffects();
                // One use takes one from the stack; at 0 or below the item leaves its storage, if
                // it has one.
                _medkitItem.StackCount--;
                if (_medkitItem.StackCount <= 0)
                {
                    _medkitItem.Storage?.Remove(_medkitItem);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Selects the branch WoundSlotOnClicked runs and whether StartApplyMedkitMode shows the
        /// amputation or heal cursor.
        /// </summary>
        public enum ApplyMedkitMode
        {
            Fixate,
            Amputate,
            HealWoundsInSlot
        }
    }
}
