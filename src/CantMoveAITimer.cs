/*
 * Counts action points down only while the current state, as an ICantMoveState, reports CantMove.
 * On entry, and on any tick where the state can move again, APLeft is refilled to the monster's
 * actual action points times Data.Global.CantMoveAPTime.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Timer that counts ticks while the enemy is stuck
    /// </summary>
    public class CantMoveAITimer : AITimer
    {
        public override AITimerType TimerType => AITimerType.CantMove;
        
        public override void OnEnter(AIState aiState)
        {
            base.OnEnter(aiState);
            APLeft = _behaviour.Monster.GetActualActionPoints() * Data.Global.CantMoveAPTime;
        }
        
        public override void ProcessAfterState(AIState aiState)
        {
            // Other states leave APLeft unchanged.
            if (!(aiState is ICantMoveState cantMoveState))
            {
                return;
            }

            if (cantMoveState.CantMove)
            {
                DecreaseTimer();
            }
            else
            {
                APLeft = _behaviour.Monster.GetActualActionPoints() * Data.Global.CantMoveAPTime;
            }
        }
    }
}
