/*
 * A shield that absorbs damage through ApplyDamage. Endless is set at creation, so duration alone
 * does not expire it. Damage at or above the remaining value breaks it, returns the overflow and
 * lets the controller's removal pass drop it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class EnergyShieldBuff : Buff, IEffectWithView, IShieldEffect, IEffectWithVisualState
    {
        [Save]
        public int Value { get; private set; }

        public float ViewValue => Value;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => false;
        public bool BlinkOnChange => true;
        public CreatureVisualState CreatureVisualState => CreatureVisualState.Shielding;

        public EnergyShieldBuff() {}
        public EnergyShieldBuff(int value, int duration = 1)
        {
            Value = value;
            Duration = duration;
            OriginalDuration = duration;
            Endless = true;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart) return;

            base.ProcessActionPoint();
        }
        
        public int ApplyDamage(int value)
        {
            Value -= value;
            // With 10 left, 4 damage leaves 6 and passes nothing through, while 14 damage leaves
            // -4 and returns 4.
            if (Value > 0) return 0;
            
            var dmgOver = Mathf.Abs(Value);
            Value = 0;
            Endless = false;
            // Exactly enough damage to reach 0 also breaks the shield and returns 0.
            Duration = 0;
            
            return dmgOver;
        }

        public void ReApplyShield(int value)
        {
            // Only the value changes; Endless and Duration stay as they are.
            Value = value;
        }
    }
}
