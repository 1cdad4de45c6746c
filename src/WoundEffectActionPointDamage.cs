/*
 * An endless wound effect that takes a rounded, fixed amount of health on every processed action
 * point while attached and not sleeping.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class WoundEffectActionPointDamage : WoundEffect
    {
        [Save]
        public int DamagePerActionPoint { get; private set; }
        public override string LocalizedDesc => EffectTag;
        public override bool ShouldSleepWhenFixated => true;

        public override float ViewValue => DamagePerActionPoint;

        public WoundEffectActionPointDamage()
        {
        }

        public WoundEffectActionPointDamage(string slotType, string parentWoundId, string effectId, float value)
            : base(slotType, parentWoundId, effectId)
        {
            // Rounded once here, e.g. 2.6 becomes 3; the view shows the rounded value.
            DamagePerActionPoint = Mathf.RoundToInt(value);
            Endless = true;
        }

        public override void ProcessActionPoint()
        {
            // The base runs before the null and sleep checks, so it still processes while asleep.
            base.ProcessActionPoint();

            if (_creature == null || IsSleep)
                return;

            var damage = DamagePerActionPoint;
            if (damage > 0)
            {
                _creature.Creature3dView.PlayDamageFade();
                _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundDotDamage;
                _creature.CreatureData.Health.Value -= damage;
            }
        }
    }
}
