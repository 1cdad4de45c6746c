/*
 * Sleeping state that can be backstabbed and reacts to noise. It mostly stands still. Each time
 * its saved TurnTimer runs out while the owner can move, it rerolls the timer and takes one step
 * in a random direction.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class Sleep : AIState
	{
		[Inject(false)]
		private TurnDebugLogger _turnLogger;

		[Inject(false)]
		private MapGrid _mapGrid;
		
		[Save]
		private TurnTimer _turnTimer;

		public override bool ReactsToNoise => true;

		public override bool CanBeBackstabbed => true;

		public override string Name => "Sleep";

		private Monster _owner;
		private AiPresetRecord _aiPreset;
		private AiBehaviour _aiBehaviour;

		public override void Initialize(AiBehaviour aiBehaviour)
		{
			base.Initialize(aiBehaviour);
			_owner = aiBehaviour.Monster;
			_aiPreset = aiBehaviour.AiPreset;
			_aiBehaviour = aiBehaviour;
		}

		public override bool ProcessActionPoint()
		{
			base.ProcessActionPoint();
			_turnLogger.StartTurn(_owner);
			if (_turnTimer.DecreaseAndCheckTimer() && _owner.CanMove())
			{
				// Random.Range with ints excludes the upper bound, hence the +1: Min 2 and Max 4
				// give 2, 3 or 4.
				_turnTimer.APsLeft = Random.Range(Data.Global.SomniaMoveTimerMin, Data.Global.SomniaMoveTimerMax + 1);
				var dir = CellPosition.RandomDirectionWithoutCenter();
				var x = _owner.CreatureData.Position.X;
				var y = _owner.CreatureData.Position.Y;

				var wasMove = false;
				var wasAttack = false;
				
				CellPosition.ChangePositionByDir(dir, ref x, ref y);
				// This only logs; the move toward the door cell is still attempted.
				if (!_aiPreset.CanOpenDoor && MapSystem.IsBlockedByDoor(_mapGrid, x, y))
				{
					_turnLogger.Log(_owner, "Standing: tried to attack door");
				}

				_aiBehaviour.MoveToPosition(x, y, ref wasMove, ref wasAttack);
				_turnLogger.Log(_owner, "Roaming");
			}
			else
			{
				_turnLogger.Log(_owner, "Standing: immobile");
			}

			return true;
		}
	}
}
