/*
 * Event of type DamageDodge that carries the damage source cell and the dealer; it has the same
 * fields as the damage event but is a separate event type.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class DamageDodgeAIEvent : IAIEvent
    {
        public readonly CellPosition DamageSource;
        public readonly Creature DamageDealer;
        public AIEventType EventType => AIEventType.DamageDodge;
        public DamageDodgeAIEvent(CellPosition damageSource, Creature damageDealer)
        {
            DamageSource = damageSource;
            DamageDealer = damageDealer;
        }
    }
}
