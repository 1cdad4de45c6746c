/*
 * An endless wound effect that takes a fixed amount of health for each player action reported to
 * PropagateAction, except eating or drinking, while it is not sleeping.
 */
namespace MELLAFEN
{
    public class WoundEffectActionDamage : WoundEffect
    {
        [Save]
        public int DamagePerTurn { get; private set; }
        public override string LocalizedDesc => EffectTag;
        public override bool ShouldSleepWhenFixated => true;

        public override float ViewValue => DamagePerTurn;

        public WoundEffectActionDamage()
        {
        }

        public WoundEffectActionDamage(string slotType, string parentWoundId, string effectId, int damagePerTurn)
            : base(slotType, parentWoundId, effectId)
        {
            DamagePerTurn = damagePerTurn;
            Endless = true;
        }

        public override void PropagateAction(PlayerActionHappened actionHappened)
        {
            if (actionHappened == PlayerActionHappened.EatOrDrink)
                return;

            if (IsSleep)
                return;

            // Zero or negative amounts do nothing. The loss is subtracted from Health.Value
            // directly, after the death reason is set, so a lethal hit is attributed to this
            // wound.
            var damage = DamagePerTurn;
            if (damage > 0)
            {
                _creature.Creature3dView.PlayDamageFade();

                _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundActionDamage;
                _creature.CreatureData.Health.Value -= damage;
            }
        }
    }
}
