/*
 * A timed buff with a float Value that acts only at turn start; on monsters it plays a suppressed
 * notification while active and stops it on removal.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SuppressedEffect : Buff
    {
        [Save]
        public float Value { get; private set; }

        /// <summary>
        /// Shows one less than Duration but never below 1; e.g. 3 shows 2, and both 2 and 1 show 1.
        /// </summary>
        public float ViewValue => Mathf.Max(Duration - 1, 1);

        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;


        public SuppressedEffect()
        {
        }

        public SuppressedEffect(float value, int duration)
        {
            Value = value;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            // Nothing is processed until the effect is attached to a creature, and then only once
            // per turn.
            if (_creature == null || IsTurnStart == false)
                return;

            base.ProcessActionPoint();
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // Non-monster creatures get no notification.
            if (_creature is Monster monster)
            {
                AiNotificationSystem.Play(monster, monster.SuppressedNotificationComponent);
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            if (_creature is Monster monster)
            {
                AiNotificationSystem.Stop(monster.SuppressedNotificationComponent, false);
            }
        }
    }
}
