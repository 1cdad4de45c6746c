/*
 * Holds an accuracy reduction that shows its remaining duration. Stacking a second one through
 * Merge adds the reductions and keeps the longer duration, so 0.1 for 3 turns plus 0.15 for 5
 * turns becomes 0.25 for 5.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class DrunkAccuracyReduce : Buff, IEffectWithView
    {
        [Save]
        public float ReduceAmount { get; private set; }

        public float ViewValue => Duration;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;

        public DrunkAccuracyReduce() { }

        public DrunkAccuracyReduce(float reduce, int duration)
        {
            ReduceAmount = reduce;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart) return;
            
            base.ProcessActionPoint();
        }
        
        public override void Merge(BaseEffect other)
        {
            // The controller merges only effects of the same runtime type, so the cast matches;
            // OriginalDuration is not changed.
            ReduceAmount += (other as DrunkAccuracyReduce).ReduceAmount;
            Duration = Mathf.Max(Duration, other.Duration);
        }
    }
}
