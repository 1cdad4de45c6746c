/*
 * AI timer for investigation: its budget is the monster's action points times the preset's
 * InvestigateMemory, it counts down only while the monster is at the interest position or cannot
 * move, and a noise event resets it.
 */
namespace MELLAFEN
{
    public class InvestigationAITimer : AITimer
    {
        public override AITimerType TimerType => AITimerType.Investigation;

        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            // E.g. 10 action points and an InvestigateMemory of 3 set APLeft to 30.
            APLeft = _behaviour.Monster.GetActualActionPoints() *
                     _behaviour.AiPreset.InvestigateMemory;
        }

        public override void ProcessAfterState(AIState aiState)
        {
            // Turns spent still moving toward the interest position do not decrease the timer.
            if (aiState is Investigate investigate &&
                (investigate.IsAtInterestPosition || investigate.CantMove))
            {
                DecreaseTimer();
            }
        }

        public override void ReactToEvent(IAIEvent aiEvent)
        {
            base.ReactToEvent(aiEvent);

            if (aiEvent.EventType == AIEventType.Noise)
            {
                APLeft = _behaviour.Monster.GetActualActionPoints() *
                         _behaviour.AiPreset.InvestigateMemory;
            }
        }
    }
}
