/*
 * Chooses and runs at most one AIManeuver at a time for an AiBehaviour. TryUseManeuver keeps the
 * current maneuver only while it is still processing and still eligible for the behaviour's
 * current state. Otherwise it ends that maneuver and picks a new one from the eligible maneuvers
 * whose AllowUse passes, and the active maneuver then processes one action point. Initialize must
 * run before TryUseManeuver, because eligibility reads _aiBehaviour.CurrentState.
 */
using System.Collections.Generic;

using UnityEngine.Pool;

namespace MELLAFEN
{
    public class AIManeuverMachine
    {
        [Save]
        private List<AIManeuver> _aiManeuvers = new List<AIManeuver>();

        /// <summary>
        /// Index into _aiManeuvers, or -1 when no maneuver is active.
        /// </summary>
        [Save]
        private int _currentManeuverId = -1;

        private AiBehaviour _aiBehaviour;

        public AIManeuver CurrentManeuver => _currentManeuverId == -1 ? null : _aiManeuvers[_currentManeuverId];

        public void Initialize(AiBehaviour aiBehaviour)
        {
            _aiBehaviour = aiBehaviour;
            foreach (var maneuver in _aiManeuvers)
            {
                maneuver.Initialize(_aiBehaviour);
            }
        }

        /// <summary>
        /// Returns false only when no maneuver is active after the check and the new pick, so the
        /// caller can fall back to processing the state.
        /// </summary>
        public bool TryUseManeuver()
        {
            if (!CheckCurrentManeuver())
            {
                TrySetNewManeuver();
            }

            if (CurrentManeuver == null)
            {
                return false;
            }

            CurrentManeuver.ProcessActionPoint();
            return true;
        }
        
        private bool CheckCurrentManeuver()
        {
            if (CurrentManeuver == null)
            {
                return false;
            }

            // Leaving an eligible state ends the maneuver even if it is still processing.
            if (!CurrentManeuver.ElligbleStates.Contains(_aiBehaviour.CurrentState))
            {
                EndCurrentManeuver();
                return false;
            }
            
            if (!CurrentManeuver.IsProcessing)
            {
                EndCurrentManeuver();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The dictionary is keyed by list index, so the key DropManager.GenerateDrop returns can
        /// be stored directly as _currentManeuverId. The pooled dictionary goes back to the pool in
        /// finally, which also covers the early return when nothing qualifies.
        /// </summary>
        private bool TrySetNewManeuver()
        {
            var maneuversToWeights = CollectionPool<Dictionary<int, float>, KeyValuePair<int, float>>.Get();
            try
            {
                for (int i = 0; i < _aiManeuvers.Count; i++)
                {
                    var maneuver = _aiManeuvers[i];
                    if (maneuver.ElligbleStates.Contains(_aiBehaviour.CurrentState) && maneuver.AllowUse(out var weight))
                    {
                        maneuversToWeights[i] = weight;
                    }
                }

                if (maneuversToWeights.Count == 0)
                {
                    return false;
                }

                var maneuverId = DropManager.GenerateDrop(maneuversToWeights);
                SetManeuver(maneuverId);
                return true;
            }
            finally
            {
                CollectionPool<Dictionary<int, float>, KeyValuePair<int, float>>.Release(maneuversToWeights);
            }
        }

        private void EndCurrentManeuver()
        {
            if (CurrentManeuver == null)
            {
                return;
            }

            CurrentManeuver.OnExit();
            _currentManeuverId = -1;
        }

        /// <summary>
        /// The old maneuver's OnExit runs before the index changes, so OnExit still sees itself as
        /// CurrentManeuver; the new maneuver's OnEnter runs after.
        /// </summary>
        private void SetManeuver(int maneuverId)
        {
            CurrentManeuver?.OnExit();
            _currentManeuverId = maneuverId;
            CurrentManeuver.OnEnter();
        }

        

        public void AddManeuver(AIManeuver aiManeuver)
        {
            _aiManeuvers.Add(aiManeuver);
        }

        /// <summary>
        /// Returns the first maneuver in insertion order that is a TManeuver or a subtype of it,
        /// typed as AIManeuver.
        /// </summary>
        public bool TryGetMeneuver<TManeuver>(out AIManeuver aiManeuver) where TManeuver : AIManeuver
        {
            foreach (var maneuver in _aiManeuvers)
            {
                if (maneuver is TManeuver)
                {
                    aiManeuver = maneuver;
                    return true;
                }
            }

            aiManeuver = null;
            return false;
        }
    }
}
