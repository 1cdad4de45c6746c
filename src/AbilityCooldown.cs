/*
 * Tracks one ability's cooldown as an effect. Duration counts down at each turn start, faster with
 * a perk bonus, and a caller can also cut it directly through ApplyCooldownRecovery.
 */
namespace MELLAFEN
{
    public class AbilityCooldown : BaseEffect
    {
        [Save]
        public string AbilityId { get; private set; }

        public AbilityCooldown()
        {
        }

        public AbilityCooldown(int duration, string id)
        {
            Duration = duration;
            OriginalDuration = duration;
            AbilityId = id;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart)
            {
                return;
            }

            if (!Endless)
            {
                // The perk sum adds extra turns of recovery. For example, a sum of 2 makes each
                // turn start lower Duration by 3.
                int dec = PerkSystem.GetPerkParameterSumInt(_creature.CreatureData, "IImplantRecovery", WeaponClass.None, WeaponSubClass.None);
                Duration -= 1 + dec;
            }
        }

        /// <summary>
        /// Subtracts value with no lower bound, so Duration can end up below zero.
        /// </summary>
        public void ApplyCooldownRecovery(int value)
        {
            Duration -= value;
        }
    }
}
