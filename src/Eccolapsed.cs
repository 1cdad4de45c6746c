/*
 * Holds its monster invulnerable, with the eccolapsing flag and effect view on, and counts the
 * action points spent in this state. OnEnter sets the flags and zeroes the saved counter.
 * OnReturnEnter restores only the flags, so a resumed state keeps its count, and OnExit clears
 * them. ProcessActionPoint only increments and logs the counter; leaving the state is decided
 * outside this class.
 */
namespace MELLAFEN
{
    public class Eccolapsed : AIState
    {
        [Inject(false)] private TurnDebugLogger _turnLogger;
        private Monster _owner;
        private AiBehaviour _aiBehaviour;
        [Save] private TurnTimer _timer;

        /// <summary>
        /// Saved, so the count survives a reload; it is reset only in OnEnter.
        /// </summary>
        [Save] private int _apSpent;

        public override string Name => "Eccolapsed";
        public override bool IgnoreStun => true;

        public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _owner = behaviour.Monster;
            _aiBehaviour = behaviour;
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            _owner.CreatureData.Health.SetInvulnerability(true);
            _owner.CreatureData.IsEccolapsing = true;
            _apSpent = 0;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(true);
        }

        public override void OnReturnEnter()
        {
            _owner.CreatureData.Health.SetInvulnerability(true);
            _owner.CreatureData.IsEccolapsing = true;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(true);
        }

        public override string GetDebugInfo()
        {
            return $"APs left: {_timer.APsLeft}";
        }

        public override bool ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);
            // One increment per processed action point, whatever the outcome of the turn.
            _apSpent += 1;
            _turnLogger.Log(_owner,
                $"AP spent in eccolapse: {_apSpent} / {_owner.GetActualActionPoints() * Data.Global.EccolapseAPTime}");
            return true;
        }

        public override void OnExit()
        {
            base.OnExit();
            _owner.CreatureData.Health.SetInvulnerability(false);
            _owner.CreatureData.IsEccolapsing = false;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(false);
        }
    }
}
