/*
 * Event of type QmorphosChanged with no data beyond its type.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class QmorphosChangedAIEvent : IAIEvent
    {
        public AIEventType EventType => AIEventType.QmorphosChanged;
    }
}
