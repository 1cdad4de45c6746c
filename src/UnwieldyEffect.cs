/*
 * A timed buff carrying an unwieldy multiplier in Value; it acts only at turn start on an attached
 * creature and shows its remaining turns in red without blinking on change.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class UnwieldyEffect : Buff, IEffectWithView
    {
        [Save]
        public float Value { get; private set; }

        public float ViewValue => Duration;

        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => false;

        public UnwieldyEffect()
        {
        }

        public UnwieldyEffect(float unwieldyMult, int duration)
        {
            // Stored as given; nothing here clamps or rounds it.
            Value = unwieldyMult;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || IsTurnStart == false)
                return;

            base.ProcessActionPoint();
        }
    }
}
