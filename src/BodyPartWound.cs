/*
 * Tracks one wound on a creature's body slot as an effect that does not expire by duration. It
 * loads its slot and wound-type records and keeps a list of sub-wound effect ids. While fixated it
 * counts down toward resolution. Fixate puts sleep-capable sub-wounds to sleep and raises perk
 * actions for players, and ApplyCoefs or HandleAutoFixation then set the resolution chance and
 * period. On each fixated turn start the tick drops; once it reaches 1, an amputation unfixates
 * and any other wound sets NeedsResolution. HealWound, HandleCompletelyGoneState and OnRemoved end
 * the sub-wounds and drop the attached status effect unless another wound still holds it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class BodyPartWound : BaseEffect, IEffectWithView, IAfterLoad
    {
        [Save] public string WoundId { get; private set; }
        [Save] public string WoundTypeId { get; private set; }
        [Save] public string SlotType { get; private set; }
        [Save] public string SlotPositionType { get; private set; }
        [Save] public string WoundSlotId { get; private set; }

        [Save] public bool IsFixated { get; private set; }
        [Save] public bool IsCompletelyGone { get; private set; }
        [Save] public bool HasAttachedEffect { get; set; }
        [Save] public bool NeedsResolution { get; private set; }
        [Save] public WoundCategory WoundCategory { get; private set; }
        /// <summary>
        /// Ids of WoundEffect entries looked up through _getEffect; an id that no longer resolves
        /// to a WoundEffect is skipped by every loop over this list.
        /// </summary>
        [Save] public List<int> SubWounds { get; private set; } = new List<int>();

        /// <summary>
        /// Counts down once per fixated turn start. It starts from WoundFixedResolutionPeriod and
        /// can be replaced by ApplyCoefs' period or a perk trigger's ActivePhaseDuration.
        /// </summary>
        [Save] private int _resolutionTick;
        [Save] private float _resolutionChance;
        /// <summary>
        /// Grows by WoundResolutionBadLuckStep on every real Unfixate and is added onto the chance
        /// in ApplyCoefs; nothing in this class lowers it again.
        /// </summary>
        [Save] private float _resolutionBadLuck = 0f;

        /// <summary>
        /// These records are not saved; the constructor and OnAfterLoad rebuild them, and
        /// AttachedEffectId and DmgType read them.
        /// </summary>
        private WoundRecord _woundTypeRecord;
        private WoundSlotRecord _woundSlotRecord;
        public WoundSlotRecord WoundSlotRecord => _woundSlotRecord;

        public string AttachedEffectId => _woundTypeRecord.OnWoundEffectId;
        /// <summary>
        /// With no creature this is still true, because a null result compares unequal to true.
        /// </summary>
        public bool CanBeInfected => _creature?.CreatureData.IgnoreInfection != true;

        public int ResolutionTick => _resolutionTick;
        public float ResolutionChance => _resolutionChance;
        public bool IsMinor => WoundCategory == WoundCategory.Minor;
        public bool IsAmputation => WoundCategory == WoundCategory.Amputation;
        public string EffectKey { get; private set; }

        public string DmgType => _woundTypeRecord.DamageType;

        public float ViewValue
        {
            get
            {
                // Counts every wound on the creature, this one included, that shares DmgType and
                // the amputation flag, split into minor and major. The larger count is shown, so 2
                // minor and 1 major fire wounds display 2.
                var majorCount = 0;
                var minorCount = 0;
                foreach (var effect in _creature.CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound wound && wound.DmgType == DmgType && wound.IsAmputation == IsAmputation)
                    {
                        if (wound.IsMinor)
                            minorCount++;
                        else
                            majorCount++;
                    }
                }
                return Mathf.Max(majorCount, minorCount);
            }
        }
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;

        /// <summary>
        /// One buffer reused by GetFixableWoundEffects instead of allocating a new list per call.
        /// </summary>
        private readonly List<WoundEffect> _fixableEffects = new List<WoundEffect>();

        public BodyPartWound()
        {
            
        }
        
        public BodyPartWound(string woundSlotId, string woundTypeId, WoundCategory woundCategory)
        {
            WoundSlotId = woundSlotId;
            WoundTypeId = woundTypeId;
            WoundCategory = woundCategory;

            // SlotPositionType comes from the slot record here; SlotType stays unset for wounds
            // built this way.
            _woundSlotRecord = Data.WoundSlots.GetRecord(WoundSlotId, true);
            SlotPositionType = _woundSlotRecord.SlotType;
            
            _woundTypeRecord = Data.Wounds.GetRecord(WoundTypeId, true);
            _resolutionChance = Data.Global.WoundDefaultResolutionChance;
            _resolutionTick = Data.Global.WoundFixedResolutionPeriod;

            // The wound never expires by duration; only HealWound clears Endless and zeroes
            // Duration so the controller's removal pass drops it.
            Endless = true;
            UpdateEffectKey();
        }

        public void OnAfterLoad()
        {
            // A loaded wound with SlotType but no WoundSlotId uses SlotType as its slot id before
            // the record lookup.
            if (string.IsNullOrEmpty(WoundSlotId) && !string.IsNullOrEmpty(SlotType))
            {
                WoundSlotId = SlotType;
            }
            
            if (string.IsNullOrEmpty(WoundTypeId))
            {
                // A missing type id is parsed from WoundId; a null result makes the record lookup
                // below receive null.
                WoundTypeId = ExtractWoundTypeId(WoundId);
            }

            _woundSlotRecord = Data.WoundSlots.GetRecord(WoundSlotId, true);
            _woundTypeRecord = Data.Wounds.GetRecord(WoundTypeId, true);

            UpdateEffectKey();
        }

        public List<WoundEffect> GetFixableWoundEffects()
        {
            // The same list instance is cleared and returned on every call, so a result kept from
            // an earlier call changes under the caller.
            _fixableEffects.Clear();

            foreach (var subWoundId in SubWounds)
            {
                var effect = _getEffect.First<WoundEffect>(subWoundId);
                // Sub-wound ids whose effect is gone or is not a WoundEffect are skipped.
                if (effect == null) continue;

                var record = Data.WoundEffects.GetRecord(effect.EffectId, true);
                
                if (record != null && record.IsFixable)
                {
                    _fixableEffects.Add(effect);
                }
            }
            
            return _fixableEffects;
        }
        
        public void Fixate()
        {
            // The early return keeps the perk actions from being raised twice for one fixation.
            if (IsFixated) return;
            
            IsFixated = true;
            UpdateSubWoundsSleepState(IsFixated);

            // Only a Player gets perk actions; any other creature is fixated without them.
            var player = _creature as Player;
            if (player == null) return;
            
            player.RaisePerkAction(PerkLevelUpActionType.OnWoundFixate, -1);
            // The general fixate action always goes first. A slot nature other than these two
            // values gets only that general action.
            switch (_woundSlotRecord.NatureType)
            {
                case "cyborg":
                    player.RaisePerkAction(PerkLevelUpActionType.OnCyborgWoundFixate, -1);
                    break;
                case "human":
                    player.RaisePerkAction(PerkLevelUpActionType.OnHumanWoundFixate, -1);
                    break;
            }
        }
        
        public void Unfixate()
        {
            if (!IsFixated) return;
            
            IsFixated = false;
            // Unfixating discards any chance set by ApplyCoefs or auto fixation and adds one
            // bad-luck step for the next ApplyCoefs.
            _resolutionChance = Data.Global.WoundDefaultResolutionChance;
            _resolutionBadLuck += Data.Global.WoundResolutionBadLuckStep;

            UpdateSubWoundsSleepState(IsFixated);
            // Needs a creature, so Unfixate must not run on a wound that has none.
            _creature.OnWoundUnFixated();
        }

        public void ApplyCoefs(float restoreCoef, int? fixedResolutionPeriod = null, bool isRawChance = false)
        {
            // The creature's fixate bonus is added first. With chance 0.3, coef 0.2, bonus 0.1 and
            // bad luck 0.05, the clamped sum is 0.6 and the result 0.65.
            restoreCoef += _creature.CreatureData.GetWoundFixateBonus();

            // A raw chance replaces the current one with the coef plus bonus and skips the 0..1
            // clamp.
            _resolutionChance = isRawChance ? restoreCoef : Mathf.Clamp(_resolutionChance + restoreCoef, 0, 1);
            _resolutionChance += _resolutionBadLuck;
            
            // Without a period argument the current countdown is kept.
            if (fixedResolutionPeriod != null)
            {
                _resolutionTick = fixedResolutionPeriod.Value;
            }
        }

        public void HealWound(CreatureData creatureData)
        {
            Endless = false;
            // Zero duration with Endless off lets the controller's end-of-tick removal pass drop
            // the wound, which then runs OnRemoved.
            Duration = 0;
            CleanupSubWounds();

            const string Arm = "Arm";
            // Healing an arm wound resets the creature's hand slot to bare hands.
            if (SlotPositionType == Arm)
            {
                CreatureSystem.SetBareHandSlot(creatureData);
            }
        }

        public void AddSubWound(WoundEffect effect)
        {
            SubWounds.Add(effect.ID);
        }

        public override void ProcessActionPoint()
        {
            // Without a creature or outside a turn start the base processing is skipped too.
            if (_creature == null || !IsTurnStart) return;

            base.ProcessActionPoint();
            
            // Gone or unfixated wounds still get base processing but never count toward
            // resolution.
            if (IsCompletelyGone) return;
            if (!IsFixated) return;
            
            _resolutionTick--;

            // With a tick of 3, the first fixated turn start leaves 2 and returns, and the next
            // leaves 1 and resolves. The tick keeps falling afterwards, so each later fixated turn
            // start resolves again.
            if (_resolutionTick > 1) return;
            
            ResolveWound();
        }
        
        public void HandleAutoFixation(PerkTrigger perkTrigger, System.Func<CreatureData, float> extraChanceProvider = null)
        {
            if (IsCompletelyGone || IsFixated || perkTrigger == null) return;
            
            // Fixate runs before the chance is set, so its perk actions fire first.
            Fixate();

            float extraChance = _creature.CreatureData.GetWoundFixateBonus();
            if (extraChanceProvider != null)
            {
                extraChance += extraChanceProvider(_creature.CreatureData);
            }

            // The chance here is the clamped sum of current chance and bonuses, without
            // _resolutionBadLuck.
            _resolutionChance = Mathf.Clamp(_resolutionChance + extraChance, 0, 1);
            _resolutionTick = perkTrigger.ActivePhaseDuration;
        }
        
        public void HandleAutoFixation(PerkTrigger perkTrigger, float extraChance)
        {
            if (IsCompletelyGone || IsFixated || perkTrigger == null) return;
            
            Fixate();

            // Same flow as the overload above, with a fixed extra chance in place of a provider.
            float extraChanceFull = _creature.CreatureData.GetWoundFixateBonus() + extraChance;

            _resolutionChance = Mathf.Clamp(_resolutionChance + extraChanceFull, 0, 1);
            _resolutionTick = perkTrigger.ActivePhaseDuration;
        }

        public void HandleCompletelyGoneState()
        {
            // The flag is set before Unfixate, so later ticks and auto fixation ignore this wound.
            // Unfixate acts only if the wound was fixated.
            IsCompletelyGone = true;
            Unfixate();
            CleanupSubWounds();
            TryToRemoveStatusEffectOnHeal();
            // The list is emptied after cleanup, so the sub-wounds are ended before their ids are
            // dropped.
            SubWounds.Clear();
        }

        public void ResetResolutionFlag()
        {
            NeedsResolution = false;
        }
        
        public override void OnRemoved()
        {
            base.OnRemoved();
            
            CleanupSubWounds();
            TryToRemoveStatusEffectOnHeal();
            SubWounds.Clear();
        }

        private void TryToRemoveStatusEffectOnHeal()
        {
            if (_creature == null) return;

            // This wound's own flag is cleared first so the scan below does not count it while it
            // is still in the controller.
            HasAttachedEffect = false;
            var shouldRemoveEffect = true;

            foreach (var effect in _creature.CreatureData.EffectsController)
            {
                // Any other wound that still holds the same attached effect keeps the status
                // effect alive.
                if (effect is BodyPartWound wound && wound.HasAttachedEffect && wound.AttachedEffectId == AttachedEffectId)
                {
                    shouldRemoveEffect = false;
                    break;
                }
            }

            if (shouldRemoveEffect)
            {
                StatusEffectsSystem.RemoveStatusEffect(AttachedEffectId, _creature.CreatureData.EffectsController);
            }
        }

        private void UpdateSubWoundsSleepState(bool isSleep)
        {
            foreach (var subWoundId in SubWounds)
            {
                if (_getEffect.First(subWoundId) is not WoundEffect woundEffect) continue;
                // Only sub-wounds that opt in are put to sleep or woken.
                if (!woundEffect.ShouldSleepWhenFixated) continue;
                
                woundEffect.IsSleep = isSleep;
            }
        }

        private void ResolveWound()
        {
            if (IsAmputation)
            {
                // An amputation does not wait for outside resolution; its countdown just ends by
                // unfixating, which also adds bad luck.
                Unfixate();
                return;
            }
            
            // Stays set until ResetResolutionFlag is called.
            NeedsResolution = true;
        }

        private void UpdateEffectKey()
        {
            // A fire wound gets "BodyPartWound_fire", and a fire amputation gets
            // "amputation_BodyPartWound_fire".
            EffectKey = IsAmputation
                ? $"amputation_{GetType().Name}_{DmgType}"
                : $"{GetType().Name}_{DmgType}";
        }

        private void CleanupSubWounds()
        {
            foreach (var subWoundId in SubWounds)
            {
                if (_getEffect.First(subWoundId) is not WoundEffect subWound) continue;
                
                // Ends each sub-wound the same way HealWound ends this one, leaving removal to the
                // controller's pass.
                subWound.Endless = false;
                subWound.Duration = 0;
            }
        }

        private string ExtractWoundTypeId(string woundId)
        {
            if (string.IsNullOrEmpty(woundId)) return null;
            
            // The type id is the second underscore-separated part, so "a_b_c" gives "b"; fewer
            // than two parts logs an error.
            string[] parts = woundId.Split('_');
            if (parts.Length < 2)
            {
                Debug.LogError($"Invalid WoundId format: {woundId}");
                return null;
            }
            return parts[1];
        }
    }
}
