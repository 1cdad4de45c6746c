/*
 * Runs a countdown AI state that keeps its monster invulnerable and then kills it by setting
 * health to zero with a dedicated death reason. OnEnter arms the saved timer and turns on
 * invulnerability, the eccolapsing flag and the effect view. OnReturnEnter turns those three back
 * on without rearming the timer, and OnExit clears them. Each processed action point counts the
 * timer down and ends the countdown once the timer reports expiry.
 */
namespace MELLAFEN
{
    public class EccolapseBack : AIState
    {
        [Inject(false)] private TurnDebugLogger _turnLogger;

        /// <summary>
        /// Saved with the state, so a restored state resumes the countdown where it stopped, since
        /// OnReturnEnter leaves it alone.
        /// </summary>
        [Save] private TurnTimer _turnTimer;
        private Monster _owner;
        public override bool IgnoreStun => true;

        public override string Name => "EccolapseBack";

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _owner = aiBehaviour.Monster;
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            // The budget is one more than the monster's actual action points. For example, 3
            // actual AP starts the timer at 4.
            _turnTimer.APsLeft = _owner.GetActualActionPoints() + 1;
            _owner.CreatureData.Health.SetInvulnerability(true);
            _owner.CreatureData.IsEccolapsing = true;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(true);
        }

        public override void OnReturnEnter()
        {
            // Only the flags and effect are reapplied here; the countdown keeps its saved value.
            _owner.CreatureData.Health.SetInvulnerability(true);
            _owner.CreatureData.IsEccolapsing = true;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(true);
        }

        public override void OnExit()
        {
            _owner.CreatureData.Health.SetInvulnerability(false);
            _owner.CreatureData.IsEccolapsing = false;
            _owner.Creature3dView.InvulnerabilityEffectView.SetActive(false);
            base.OnExit();
        }

        public override string GetDebugInfo()
        {
            return $"Turns left: {_turnTimer.APsLeft}";
        }

        public override bool ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);
            if (_turnTimer.DecreaseAndCheckTimer())
            {
                // The flags are cleared and the death reason recorded before health is zeroed, so
                // setting Value to 0 meets a vulnerable creature whose cause of death is already
                // known.
                _owner.Creature3dView.InvulnerabilityEffectView.SetActive(false);
                _owner.CreatureData.Health.SetInvulnerability(false);
                _owner.CreatureData.IsEccolapsing = false;
                _owner.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.EccolapseBack;
                _owner.CreatureData.Health.Value = 0;
                _turnLogger.Log(_owner, "Eccolapse Back is done");
            }
            else
            {
                _turnLogger.Log(_owner, "Eccolapse Back is in progress");
            }

            // Returns true on both branches, whether the countdown finished or not.
            return true;
        }
    }
}
