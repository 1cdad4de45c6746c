/*
 * Event of type Damage that carries the cell the damage came from and the creature that dealt it,
 * both fixed at construction.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class DamageAIEvent : IAIEvent
    {
        public readonly CellPosition DamageSource;
        public readonly Creature DamageDealer;
        public AIEventType EventType => AIEventType.Damage;
        public DamageAIEvent(CellPosition damageSource, Creature damageDealer)
        {
            DamageSource = damageSource;
            DamageDealer = damageDealer;
        }
    }
}
