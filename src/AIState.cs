/*
 * Base class for AI states. Subclasses override the behaviour flags and the hooks that
 * AIStateMachine calls. SetState calls OnExit on the old state and OnEnter on the new one, or
 * OnReturnEnter when returning to it.
 */
namespace MELLAFEN
{
    public abstract class AIState : IWrapTypeOnSave
    {
        private AiBehaviour _behaviour;
        
        public abstract string Name { get; }
        public virtual string UIName => Name;

        public virtual bool IgnoreStun => false;
        public virtual bool ReactsToNoise => false;
        public virtual bool CanMeleeAttackDoor => true;
        public virtual bool CanBeTraitor => true;
        public virtual bool CanBeBackstabbed => false;
        public virtual bool ReactsToPlayerGifts => true;

        public virtual void Initialize(AiBehaviour behaviour)
        {
            _behaviour = behaviour;
        }

        public virtual void OnEnter(IAIEvent aiEvent = null)
        {
            
        }

        /// <summary>
        /// By default a return is handled as a fresh entry with no event.
        /// </summary>
        public virtual void OnReturnEnter()
        {
            OnEnter();
        }

        public virtual string GetDebugInfo()
        {
            return "";
        }

        /// <summary>
        /// True means the action point was handled; false makes AIStateMachine.ProcessActionPoint
        /// run another pass that tries transitions again.
        /// </summary>
        public virtual bool ProcessActionPoint()
        {
            return true;
        }

        public virtual void OnExit()
        {
           
        }

        public virtual void OnProcessActionPoint()
        {
            
        }

        public virtual void ReactToEvent(IAIEvent aiEvent)
        {
            
        }
    }
}
