/*
 * Idle state whose every action point only starts the debug turn, logs and returns true, skipping
 * base processing and any movement.
 */
namespace MELLAFEN
{
	public class Stay : AIState
	{
		[Inject(false)]
		private TurnDebugLogger _turnLogger;

		public override string Name => "Stay";

		public override string UIName => "Idle";

		private Monster _owner;

		public override void Initialize(AiBehaviour behaviour)
		{
			base.Initialize(behaviour);
			_owner = behaviour.Monster;
		}

		public override bool ProcessActionPoint()
		{
			_turnLogger.StartTurn(_owner);
			_turnLogger.Log(_owner, "Chilling :)");
			return true;
		}
	}
}
