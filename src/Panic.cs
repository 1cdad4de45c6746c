
/*
 * Flee state: each action point moves the owner away from a danger cell. That cell is the current
 * target's position or, for a None target, the cell given to SetDangerPos. Being seen is redefined
 * as being within MAX_DISTANCE_TO_PANIC cells by squared distance, not by sight. Entry speeds the
 * move animation to 1.5 times run speed and shows the panic notification; exit restores normal
 * speed and stops the notification.
 */
namespace MELLAFEN
{
	public class Panic : HasTargetState, IIgnoreEndlessHunt
	{
		public const int MAX_DISTANCE_TO_PANIC = 6;
		[Inject(false)]
		private TurnDebugLogger _turnLogger;

		[Save]
		private CellPosition _dangerPosition;

		private Monster _owner;
		private AiBehaviour _aiBehaviour;

		public override string Name => "Panic";

		/// <summary>
		/// Compares squared values to avoid a square root: 6 gives a limit of 36, so a squared
		/// distance of 36 counts as seen and 37 does not.
		/// </summary>
		public override bool IsTargetSeen => CellPosition.DistanceSquared(_owner.CreatureData.Position, TargetCellPos)
		                                     <= MAX_DISTANCE_TO_PANIC * MAX_DISTANCE_TO_PANIC;

		public override string GetDebugInfo()
		{
			return $"Current target: {CurrentTarget.GetTargetInfo()}";
		}

		public override void Initialize(AiBehaviour behaviour)
		{
			base.Initialize(behaviour);
			_owner = behaviour.Monster;
			_aiBehaviour = behaviour;
		}

		public override void OnEnter(IAIEvent aiEvent = null)
		{
			base.OnEnter(aiEvent);
			_owner.Creature3dView.AnimatorController.MoveTimeScale =
				Data.Global.PlayerRunMoveTimeScale * 1.5f;
			AiNotificationSystem.Play(_owner, _owner.PanicNotificationComponent, _owner.BehaviourNotifications);
		}
		public override void OnExit()
		{
			base.OnExit();
			_owner.Creature3dView.AnimatorController.MoveTimeScale = Data.Global.PlayerNormalMoveTimeScale;
			AiNotificationSystem.Stop(_owner.PanicNotificationComponent);
		}

		public override bool ProcessActionPoint()
		{
			_turnLogger.StartTurn(_owner);
			var dir = GetDangerPosition().CalcDirection(_owner.CreatureData.Position);
			var x = _owner.CreatureData.Position.X;
			var y = _owner.CreatureData.Position.Y;
			// When stuck, the owner only turns to dir, and the action point is still spent by
			// returning true.
			if (!_owner.CanMove())
			{
				_turnLogger.Log(_owner, "Cannot move, looking away");
				_owner.ChangeDirection(dir);
				return true;
			}

			CellPosition.ChangePositionByDir(dir, ref x, ref y);

			// The two outcomes differ only in the log; the action point is consumed either way.
			if (_aiBehaviour.TryMoveAway(GetDangerPosition(), out _, out _, false, true))
			{
				_turnLogger.Log(_owner, $"Moved away from target ({dir})");
			}
			else
			{
				_turnLogger.Log(_owner, $"Cant moved away from target ({dir})");
			}

			return true;
		}

		private CellPosition GetDangerPosition()
		{
			// A target of type None has no position of its own, so it relies on SetDangerPos
			// having been called first. Otherwise the default cell is used.
			return CurrentTarget.Type == AiTargetType.None ? _dangerPosition : CurrentTarget.GetPosition(_owner.CreatureData.Position);
		}

		public void SetDangerPos(CellPosition cellPosition)
		{
			_dangerPosition = cellPosition;
		}
	}
}
