/*
 * Event of type TeammateDeath that carries the cell of the death, the dead teammate's data and
 * whether that teammate was a leader, all set once by the constructor.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class TeammateDeathAIEvent : IAIEvent
    {
        public readonly CellPosition DeathPosition;
        public readonly CreatureData TeammateData;
        public readonly bool IsTeammateLeader;

        public AIEventType EventType => AIEventType.TeammateDeath;
        public TeammateDeathAIEvent(CellPosition deathPosition, CreatureData teammateData, bool isTeammateLeader)
        {
            DeathPosition = deathPosition;
            TeammateData = teammateData;
            IsTeammateLeader = isTeammateLeader;
        }
    }
}
