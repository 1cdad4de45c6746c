/*
 * Fires the owner's ultimate perk at the current target's cell. AllowUse accepts only with an
 * ultimate perk, a roll within the preset's UltimateChance, and a current state exposing a seen
 * target. ProcessActionPoint then activates the perk in one action point.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class UltimateManeuver : AIManeuver
    {
        [Inject] private TurnDebugLogger _turnLogger;
        private Monster _owner;
        private AiBehaviour _aiBehaviour;
        private AiPresetRecord _aiPreset;

        public override string Name
        {
            get { return "Ultimate"; }
        }

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _owner = aiBehaviour.Monster;
            _aiBehaviour = aiBehaviour;
            _aiPreset = aiBehaviour.AiPreset;
        }

        public override bool AllowUse(out float weight)
        {
            if (!_owner.HasUltimatePerk())
            {
                weight = 0f;
                return false;
            }

            float num = Random.Range(0f, 1f);
            // A roll above the chance rejects: with UltimateChance 0.25, a roll of 0.2 passes and
            // 0.3 fails. The roll happens before the state check, on every evaluation.
            if (num > _aiPreset.UltimateChance)
            {
                weight = 0f;
                return false;
            }

            IHasTargetState hasTargetState = _aiBehaviour.CurrentState as IHasTargetState;
            if (hasTargetState == null || !hasTargetState.HasTarget || !hasTargetState.IsTargetSeen)
            {
                weight = 0f;
                return false;
            }

            weight = 1f;
            return true;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);
            // Relies on the current state still being the IHasTargetState that AllowUse checked.
            // The result of the as-cast is used without a null check.
            CellPosition targetCellPos = (_aiBehaviour.CurrentState as IHasTargetState).TargetCellPos;
            _owner.ActivateUltimatePerk(targetCellPos);
            _turnLogger.LogManeuver(_owner, "Activated ultimate");
            IsProcessing = false;
        }
    }
}
