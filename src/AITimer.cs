/*
 * Abstract action-point countdown tied to an AI behaviour. Subclasses fill APLeft, usually in
 * OnEnter. On each state tick the base class lowers it in exactly one of ProcessBeforeState or
 * ProcessAfterState, chosen by IsProcessingAfter, which defaults to after. IsDone becomes true
 * once APLeft reaches zero. Initialize must run before any subclass reads _behaviour.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Timer that decreases depending of ai state behaviour
    /// </summary>
    public abstract class AITimer : IReadOnlyAITimer, IWrapTypeOnSave
    {
        public abstract AITimerType TimerType { get; }

        [Save]
        public int APLeft { get; protected set; }

        public HashSet<AIState> ElligbleStates = new HashSet<AIState>();
        protected AiBehaviour _behaviour;
        public virtual bool IsDone => APLeft <= 0;

        public virtual bool IsProcessingAfter => true;

        public virtual void Initialize(AiBehaviour behaviour)
        {
            _behaviour = behaviour;
        }
        
        public virtual void OnEnter(AIState aiState)
        {
        }

        public virtual void ProcessBeforeState(AIState aiState)
        {
            if (!IsProcessingAfter)
            {
                DecreaseTimer();
            }
        }

        public virtual void ProcessAfterState(AIState aIState)
        {
            if (IsProcessingAfter)
            {
                DecreaseTimer();
            }
        }
        
        /// <summary>
        /// Clamps at zero, so extra ticks keep IsDone true instead of driving APLeft negative.
        /// </summary>
        protected void DecreaseTimer()
        {
            if (APLeft > 0)
            {
                APLeft--;
            }
        }
        
        public virtual void OnExit()
        {
        }

        public virtual void ReactToEvent(IAIEvent aiEvent)
        {
        }
    }
}
