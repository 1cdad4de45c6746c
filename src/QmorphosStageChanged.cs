/*
 * State with no behaviour of its own: each action point runs the base processing and then returns
 * false, where most states here return true.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class QmorphosStageChanged : AIState
    {
        private AiBehaviour _aiBehaviour;

        public override string Name => "QmorphosStage";

        public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _aiBehaviour = behaviour;
        }

        public override bool ProcessActionPoint()
        {
            base.ProcessActionPoint();
            return false;
        }
    }
}
