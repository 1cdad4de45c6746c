/*
 * A status effect whose Level, kept between 0 and 100, moves each turn according to a configured
 * progression type. A stage taken from Level decides which wound effects the status keeps on the
 * creature. Level changes come from ProcessActionPoint at turn start or from ApplyLevelChange.
 * UpdateStageBasedOnLevel maps Level to stages 1 to 4, and on a change HandleStageChange replaces
 * the previous sub wounds with ones built from that stage's table, recording their IDs in
 * SubWounds. On removal those sub wounds are expired and body part wounds pointing at this status
 * are detached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class StatusEffect : BaseEffect, IEffectWithView, IEffectWithVisualState
    {
        [Save]
        private int _stage;

        [Save]
        private int _holdDuration;

        [Save]
        private bool _isHolding;

        [Save]
        private bool _isHoldCompleted;

        /// <summary>
        /// Starts at the record's IncrementModifier and rises by 1 each time RefreshStatusEffect
        /// follows a completed hold.
        /// </summary>
        [Save]
        private float _incrementModifier;

        [Save]
        private float _decrementModifier;

        [Save]
        public int Level { get; set; }

        [Save]
        public string StatusEffectId { get; private set; }

        [Save]
        public StatusEffectRenewalType RenewalType { get; private set; }

        [Save]
        public bool IsProgressionIgnored { get; set; }

        /// <summary>
        /// IDs of wound effects created for the current stage; HandleStageChange and OnRemoved use
        /// them to find and drop those wounds.
        /// </summary>
        [Save]
        public List<int> SubWounds { get; private set; } = new List<int>();

        /// <summary>
        /// Maps Level 0..100 onto 0..1; e.g. 40 shows as 0.4.
        /// </summary>
        public float ViewValue => Mathf.Clamp(Level, 0, 100) / 100f;

        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Percent100;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;
        /// <summary>
        /// Looked up from the config table on every read.
        /// </summary>
        public CreatureVisualState CreatureVisualState => Data.StatusEffects.GetRecord(StatusEffectId).VisualState;

        public int Stage => _stage;

        public StatusEffect()
        {
        }

        public StatusEffect( string id, int initialLevel = 1)
        {
            var record = Data.StatusEffects.GetRecord(id);
            StatusEffectId = id;
            RenewalType = record.RenewalType;
            _incrementModifier = record.IncrementModifier;
            _decrementModifier = record.DecrementModifier;
            // Unity's integer Random.Range excludes the upper bound, so +1 makes HoldDurationMax
            // reachable.
            _holdDuration = Random.Range(record.HoldDurationMin, record.HoldDurationMax + 1);

            Level = initialLevel;
            Endless = true;
        }

        public override void Initialize(IEffectGetter effectGetter, Creature creature, int id)
        {
            base.Initialize(effectGetter, creature, id);
            
            // With _stage still 0 after construction, the first call always creates the stage's
            // wounds; a saved stage that already matches Level recreates nothing.
            if (creature != null)
            {
                UpdateStageBasedOnLevel();
            }
        }

        public WoundEffect GetWoundEffect(int id)
        {
            return _getEffect.First<WoundEffect>(id);
        }

        public void ResetStatusEffect()
        {
            // Does not update the stage; that waits for the next stage update.
            Level = 1;
        }

        public void RefreshStatusEffect()
        {
            // Only acts after a PeakHold cycle has finished: the next climb is one step faster per
            // turn and a new hold length is rolled. Without a completed hold it does nothing.
            if (_isHoldCompleted)
            {
                _isHoldCompleted = false;
                _incrementModifier++;
                var record = Data.StatusEffects.GetRecord(StatusEffectId);
                _holdDuration = Random.Range(record.HoldDurationMin, record.HoldDurationMax + 1);
            }
        }

        public void ApplyLevelChange(int initialLevel, bool force = false, bool updateStage = false)
        {
            // Ignored entirely while IsProgressionIgnored is set.
            if (IsProgressionIgnored)
                return;

            // Adds to Level, or with force sets it, clamped to 0..100 either way; e.g. 90 plus 20
            // gives 100. The stage and its wounds follow only when updateStage is set, otherwise
            // at the next turn start.
            if (!force)
            {
                var tempLevel = Level + initialLevel;
                Level = Mathf.Clamp(tempLevel, 0, 100);
            }
            else
            {
                Level = Mathf.Clamp(initialLevel, 0, 100);
            }

            if (updateStage)
            {
                UpdateStageBasedOnLevel();
            }
        }

        public override void ProcessActionPoint()
        {
            // All progression runs once per turn, at turn start.
            if (!IsTurnStart)
                return;

            base.ProcessActionPoint();

            // A level of 0 ends the effect by dropping Endless and zeroing Duration instead of
            // progressing.
            if (Level <= 0)
            {
                Endless = false;
                Duration = 0;

                return;
            }

            switch (Data.StatusEffects.GetRecord(StatusEffectId).ProgressionType)
            {
                case StatusEffectProgressionType.Increment:
                    IncrementLevel();
                    break;
                case StatusEffectProgressionType.Decrement:
                    DecrementLevel();
                    break;
                case StatusEffectProgressionType.PeakHold:
                    PeakHoldLevel();
                    break;
                case StatusEffectProgressionType.None:
                    break;
                default:
                    break;
            }

            UpdateStageBasedOnLevel();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Clears the attachment flag on body part wounds linked to this status id.
            foreach (var cEffect in _creature.CreatureData.EffectsController)
            {
                if (cEffect is BodyPartWound bodyPartWound && bodyPartWound.HasAttachedEffect && bodyPartWound.AttachedEffectId == StatusEffectId)
                {
                    bodyPartWound.HasAttachedEffect = false;
                }
            }

            foreach (var sub in SubWounds)
            {
                var subWound = GetWoundEffect(sub);
                // Sub wounds are expired through their duration rather than removed from the
                // controller here.
                subWound.Endless = false;
                subWound.Duration = 0;
            }

            SubWounds.Clear();
        }

        /// <summary>
        /// Climbs until Level reaches 100, then counts _holdDuration down once per turn while
        /// holding, and afterwards falls every turn until RefreshStatusEffect starts a new cycle.
        /// The turn the peak is reached already counts toward the hold, so a hold length of 1 ends
        /// on that same turn.
        /// </summary>
        private void PeakHoldLevel()
        {
            if (!_isHoldCompleted)
            {
                if (Level >= 100 && !_isHolding)
                {
                    Level = 100;
                    _isHolding = true;
                }

                if (!_isHolding)
                {
                    IncrementLevel();

                    return;
                }

                _holdDuration--;

                if (_holdDuration <= 0)
                {
                    _isHolding = false;
                    _isHoldCompleted = true;
                }
            }
            else
            {
                DecrementLevel();
            }
        }

        private void IncrementLevel()
        {
            // Example: Level 40 with modifier 2.4 gives 42.4, rounded to 42; the result never
            // exceeds 100.
            Level = Mathf.RoundToInt(Mathf.Min(Level + 1f * _incrementModifier, 100f));
        }

        private void DecrementLevel()
        {
            // The resist modifier adds to the decrement; e.g. Level 40 with decrement modifier 2
            // and resist modifier 3 gives 35, never below 0.
            Level = Mathf.RoundToInt(Mathf.Max(Level - (1f * _decrementModifier + (GetResistModifier())), 0f));
        }

        /// <summary>
        /// Takes the lowest rounded resist among the resist types tied to this status, divides it
        /// by the record's ResistModifier and rounds; e.g. a lowest resist of 30 with threshold 10
        /// gives 3. Returns 0 when the status has no resist types, the list is empty, or the
        /// threshold is effectively zero.
        /// </summary>
        private int GetResistModifier()
        {
            int resistValue = int.MaxValue;
            int modifier = 0;

            var modifierThreshold = Data.StatusEffects.GetRecord(StatusEffectId).ResistModifier;
            var resistTypes = StatusEffectsSystem.GetResistTypesByStatusEffectId(StatusEffectId);

            if (resistTypes == null)
            {
                return 0;
            }

            foreach (var resistType in resistTypes)
            {
                var resistValueRound = Mathf.RoundToInt(_creature.CreatureData.GetResist(resistType));
                resistValue = Mathf.Min(resistValue, resistValueRound);
            }

            if (resistValue == int.MaxValue)
            {
                resistValue = 0;
            }

            if (Mathf.Abs(modifierThreshold) > Mathf.Epsilon)
            {
                modifier = Mathf.RoundToInt(resistValue / modifierThreshold);
            }
            
            return modifier;
        }

        private void UpdateStageBasedOnLevel()
        {
            int newStage;
            // Thresholds at 25, 50 and 75: e.g. 24 is stage 1, 50 is stage 3, 100 is stage 4.
            switch (Level)
            {
                case var _ when Level < 25:
                    newStage = 1;
                    break;
                case var _ when Level < 50:
                    newStage = 2;
                    break;
                case var _ when Level < 75:
                    newStage = 3;
                    break;
                default:
                    newStage = 4;
                    break;
            }

            if (newStage != _stage)
            {
                _stage = newStage;
                HandleStageChange();
            }
        }

        private void HandleStageChange()
        {
            var record = Data.StatusEffects.GetRecord(StatusEffectId);
            Dictionary<string, float> woundEffect = null;

            switch (_stage)
            {
                case 1:
                    woundEffect = record.Stage1WoundEffects;
                    break;
                case 2:
                    woundEffect = record.Stage2WoundEffects;
                    break;
                case 3:
                    woundEffect = record.Stage3WoundEffects;
                    break;
                case 4:
                    woundEffect = record.Stage4WoundEffects;
                    break;
            }

            // Wounds from the old stage are removed before the new stage's wounds are added, so
            // stages never stack.
            foreach (var sub in SubWounds)
            {
                _creature.CreatureData.EffectsController.Remove(sub);
            }

            SubWounds.Clear();

            foreach (var effect in woundEffect)
            {
                // The status id is passed as both slot type and parent wound id; a null result
                // from the factory is skipped.
                var wound = Singleton<EffectFactory>.Instance.CreateWoundEffect(effect.Key, StatusEffectId, StatusEffectId, effect.Value, default);
                
                if (wound != null)
                {
                    _creature.CreatureData.EffectsController.Add(wound);
                    SubWounds.Add(wound.ID);
                }
            }
        }
    }
}
