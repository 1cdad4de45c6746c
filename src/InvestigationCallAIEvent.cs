/*
 * Event of type InvestigationCall that carries only the cell to investigate, set once in the
 * constructor.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class InvestigationCallAIEvent : IAIEvent
    {
        public readonly CellPosition InvestigatePosition;

        public AIEventType EventType => AIEventType.InvestigationCall;
        public InvestigationCallAIEvent(CellPosition investigatePosition)
        {
            InvestigatePosition = investigatePosition;
        }
    }
}
