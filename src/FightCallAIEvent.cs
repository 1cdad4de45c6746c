/*
 * Event of type FightCall that carries the target to fight and whether the call is for offense or
 * defense, both set once by the constructor.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class FightCallAIEvent : IAIEvent
    {
        public readonly AiTarget AiTarget;
        public readonly FightType Type;
        public AIEventType EventType => AIEventType.FightCall;
        public FightCallAIEvent(AiTarget aiTarget, FightType fightType)
        {
            Type = fightType;
            AiTarget = aiTarget;
        }
        public enum FightType
        {
            Offense,
            Defense
        }
    }
}
