/*
 * Base class for the maneuvers that AIManeuverMachine picks and runs. AllowUse reports whether the
 * maneuver can start and with what weight, and base OnEnter sets IsProcessing.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public abstract class AIManeuver : IWrapTypeOnSave
    {
        [Save]
        private bool _isProcessing;

        public abstract string Name { get; }

        public abstract bool AllowUse(out float weight);

        /// <summary>
        /// Only subclasses can clear this; AIManeuverMachine ends the maneuver on its next check
        /// once it reads false.
        /// </summary>
        public bool IsProcessing
        {
            get => _isProcessing;
            protected set => _isProcessing = value;
        }
        
        /// <summary>
        /// The maneuver is chosen or kept only while the owner's current state is in this set,
        /// which starts empty.
        /// </summary>
        public HashSet<AIState> ElligbleStates = new HashSet<AIState>();
        
        protected AIManeuver()
        {
        }

        public virtual void Initialize(AiBehaviour aiBehaviour) { }

        public virtual void OnEnter()
        {
            IsProcessing = true;
        }

        public virtual void ProcessActionPoint()
        {
        }

        public virtual void OnExit()
        {
        }
    }
}
