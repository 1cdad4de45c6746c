/*
 * Fixed countdown: entry sets APLeft to the actual action points times
 * Data.Global.EccolapseAPTime, and base ticking then runs it down.
 */
namespace MELLAFEN
{
    public class EccolapseAITimer : AITimer
    {
        public override AITimerType TimerType => AITimerType.Eccolapse;

        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            APLeft = _behaviour.Monster.GetActualActionPoints() * Data.Global.EccolapseAPTime;
        }
    }
}
