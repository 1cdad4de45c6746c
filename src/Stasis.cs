
/*
 * Stasis makes the owner invulnerable with a visible effect and clears IsEccolapsing on entry;
 * exit lifts invulnerability, hides the effect and clears IsEccolapsing again.
 */
namespace MELLAFEN
{
	public class Stasis : AIState
	{
		[Inject(false)]
		private TurnDebugLogger _turnLogger;

		public override string Name => "Stasis";

		private Monster _owner;

		public override void Initialize(AiBehaviour aiBehaviour)
		{
			base.Initialize(aiBehaviour);
			_owner = aiBehaviour.Monster;
		}

		public override void OnEnter(IAIEvent aiEvent = null)
		{
			base.OnEnter(aiEvent);
			// Logs once at entry, since this state has no per-action-point override.
			_turnLogger.StartTurn(_owner);
			
			_owner.CreatureData.Health.SetInvulnerability(true);
			_owner.CreatureData.IsEccolapsing = false;
			
			_owner.Creature3dView.InvulnerabilityEffectView.SetActive(true);
			_turnLogger.Log(_owner, "In Stasis");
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
