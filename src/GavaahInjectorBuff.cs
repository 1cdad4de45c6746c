/*
 * Holds damage, accuracy and LosBonusValue bonuses for a limited time. The effect view shows its
 * remaining duration without red colouring or blinking. The buff counts down through base
 * processing only on turn starts while attached to a creature; the bonus values are set once in
 * the constructor.
 */
namespace MELLAFEN
{
    public class GavaahInjectorBuff : Buff, IEffectWithView
    {
        [Save]
        public float DamageValue { get; private set; }
        [Save]
        public float AccuracyValue { get; private set; }
        [Save]
        public int LosBonusValue { get; private set; }

        public float ViewValue => Duration;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => false;
        public bool BlinkOnChange => false;

        public GavaahInjectorBuff() { }
        
        public GavaahInjectorBuff(float damageValue, float accuracyValue, int losBonusValue, int duration)
        {
            DamageValue = damageValue;
            AccuracyValue = accuracyValue;
            LosBonusValue = losBonusValue;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart) return;

            base.ProcessActionPoint();
        }
    }
}
