/*
 * A barrier absorbing damage with the same rules as the energy shield but its own visual state. It
 * starts endless, soaks hits through ApplyDamage until its value runs out, then passes the excess
 * on. On breaking it zeroes its duration so the controller removes it at the end of that action
 * point.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class EtherealBarrierBuff : Buff, IEffectWithView, IShieldEffect, IEffectWithVisualState
    {
        [Save]
        public int Value { get; private set; }

        public float ViewValue => Value;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => false;
        public bool BlinkOnChange => true;
        public CreatureVisualState CreatureVisualState => CreatureVisualState.EtherealBarrier;

        public EtherealBarrierBuff() {}
        public EtherealBarrierBuff(int value, int duration = 1)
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
            // With 8 left, a 5 hit leaves 3 and returns 0, while an 11 hit drops to -3 and returns
            // 3 as pass-through damage.
            if (Value > 0) return 0;
            
            var dmgOver = Mathf.Abs(Value);
            Value = 0;
            Endless = false;
            Duration = 0;
            
            return dmgOver;
        }

        public void ReApplyShield(int value)
        {
            // Sets the value only; a broken barrier keeps Endless off and Duration at zero.
            Value = value;
        }
    }
}
