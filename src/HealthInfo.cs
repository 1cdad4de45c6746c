/*
 * Saved health pool with a maximum, a damage multiplier and an invulnerability flag. Every write
 * to Value goes through one setter. The setter ignores writes while invulnerable and scales only
 * decreases by the multiplier. It raises OnValueChanged with the amount subtracted, and raises
 * Killed on the step from positive health to zero or below. Copy, Reinitialize and
 * AdjustHealthForQmorph write _value directly. Revive and IncreaseMaxHealth save, reset and
 * restore the multiplier (and for IncreaseMaxHealth the invulnerability flag) around the setter.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;
namespace MELLAFEN
{
    public class HealthInfo
    {
        public int Value
        {
            get
            {
                return this._value;
            }
            set
            {
                if (this._invulnerability)
                {
                    return;
                }
                // delta is positive for damage and negative for healing.
                int delta = this._value - value;
                int previousValue = this._value;
                if (value < this._value)
                {
                    // Example: going from 50 to 40 with a multiplier of 1.5 subtracts
                    // RoundToInt(15) = 15, leaving 35.
                    delta = Mathf.RoundToInt((float)delta * this._dmgMult);
                }
                this._value -= delta;
                Action<int> onValueChanged = this.OnValueChanged;
                // Handlers receive the delta that was applied, where a positive number means
                // health was lost.
                if (onValueChanged != null) onValueChanged(delta);
                // Killed fires only when health crosses into death, not on further damage to a
                // pool that is already dead.
                if (this.Dead && previousValue > 0)
                {
                    Action killed = this.Killed;
                    if (killed != null) killed();

                }
            }
        }
        public bool Dead
        {
            get
            {
                return this._value <= 0;
            }
        }
        public bool Alive
        {
            get
            {
                return this._value > 0;
            }
        }
        public bool IsFull
        {
            get
            {
                return this._value == this.MaxValue;
            }
        }
        public float Percent
        {
            get
            {
                // Capped at 1 when health is above MaxValue, which RestoreWithoutLimit can cause.
                return Mathf.Min((float)this._value / (float)this.MaxValue, 1f);
            }
        }
        public bool Invulnerability
        {
            get
            {
                return this._invulnerability;
            }
        }
        public float DamageMultiplier
        {
            set
            {
                this._dmgMult = value;
            }
        }
        /// <summary>
        /// Events start with empty handlers, so invoking them never hits null.
        /// </summary>
        public event Action Killed = () => { };
        public event Action<int> OnValueChanged = delegate (int a) { };
        public HealthInfo()
        {
        }
        public void Restore(int val, bool ignoreHealMultiplier = false)
        {
            // A dead pool cannot be healed here; Revive has to run first.
            if (this.Dead)
            {
                return;
            }
            // A negative val is let through even at full health, so Restore can also lower health.
            // The result is clamped to the range 0 to MaxValue.
            if (this.Value < this.MaxValue || val < 0)
            {
                // This goes through the setter, so a lowering val is scaled by the multiplier and
                // is blocked by invulnerability.
                this.Value = Mathf.Clamp(this.Value + (ignoreHealMultiplier ? val : this.HealVal(val)), 0, this.MaxValue);
            }
        }
        public void Copy(HealthInfo source)
        {
            this.MaxValue = source.MaxValue;
            this.ReasonOfDeath = source.ReasonOfDeath;
            this._value = source._value;
            this._dmgMult = source._dmgMult;
            this._invulnerability = source._invulnerability;
        }
        public void RestoreWithoutLimit(int val)
        {
            // No clamp is applied, so health can go above MaxValue.
            this.Value += val;
        }
        public int HealVal(int val)
        {
            // Rounding an int returns val unchanged.
            return Mathf.RoundToInt((float)val);
        }
        public HealthInfo(int health)
        {
            // Goes through the setter from 0 to health. The delta is negative, so no multiplier
            // applies, and Killed is not raised for a positive health.
            this.Value = (this.MaxValue = health);
        }
        public void ClearDependencies()
        {
            // Replaces every subscriber with an empty handler, dropping the references to
            // listeners.
            this.Killed = () => { };
            this.OnValueChanged = delegate (int _) { };
        }
        public void Revive()
        {
            // The multiplier is 1 only for this write and is then restored. Invulnerability still
            // blocks the revive.
            float dmgMult = this._dmgMult;
            this._dmgMult = 1f;
            this.Value = 1;
            this._dmgMult = dmgMult;
        }
        public void Reinitialize(int value)
        {
            // Sets current and maximum health together, at least 1, without raising any events.
            this._value = (this.MaxValue = Mathf.Max(1, value));
        }
        public void SetInvulnerability(bool val)
        {
            this._invulnerability = val;
        }
        public void IncreaseMaxHealth(int val, bool allowOvermax = false)
        {
            // The maximum never drops below 1.
            this.MaxValue = Mathf.Max(this.MaxValue + val, 1);
            if (!allowOvermax)
            {
                // Through the setter, the clamp would be scaled by the multiplier or blocked by
                // invulnerability, so both are turned off and then restored. OnValueChanged still
                // fires, but Killed cannot, because a positive health is clamped to at least 1.
                float dmgMult = this._dmgMult;
                bool invulnerability = this._invulnerability;
                this._dmgMult = 1f;
                this._invulnerability = false;
                this.Value = Mathf.Clamp(this.Value, 0, this.MaxValue);
                this._dmgMult = dmgMult;
                this._invulnerability = invulnerability;
            }
        }
        public void AdjustHealthForQmorph(int newMaxHealth, int currentMaxHealth, int currentValue)
        {
            // Keeps the health fraction: 30 of 60 scaled to a new maximum of 100 gives 50.
            float ratio = (float)currentValue / (float)currentMaxHealth;
            this.MaxValue = Mathf.Max(1, newMaxHealth);
            int newValue = Mathf.Min(Mathf.RoundToInt((float)newMaxHealth * ratio), newMaxHealth);
            // The result is at least 1, so this never kills, and writing the field directly fires
            // no events.
            this._value = Mathf.Max(1, newValue);
        }
        [Save]
        public int MaxValue;
        [Save]
        public HealthInfo.DeathReason ReasonOfDeath;
        [Save]
        private int _value;
        [Save]
        private float _dmgMult = 1f;
        [Save]
        private bool _invulnerability;
        public enum DeathReason
        {
            /// <summary>
            /// Because None is -1, a ReasonOfDeath that was never set is FallingDown (0), not None.
            /// </summary>
            None = -1,
            FallingDown,
            ReceiveDamage,
            Burned,
            Exploded,
            Starvation,
            AmputatedCriticalPart,
            WoundActionDamage,
            WoundDotDamage,
            WoundEatDamage,
            WoundMoveDamage,
            AbortMission,
            LeaveStation,
            PoisonDotDamage,
            EccolapseBack,
            VictoryDeath,
            MissionFailed,
        }
    }
}
