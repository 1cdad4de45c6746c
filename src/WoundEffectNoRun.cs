/*
 * When added, forces the creature's next-turn move state: Normal if it is currently running,
 * otherwise None.
 */
namespace MELLAFEN
{
	public class WoundEffectNoRun : WoundEffect
	{
		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);
		
		public WoundEffectNoRun()
		{
		}

		public WoundEffectNoRun(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
		{
			Endless = true;
		}

		public override void OnAdded()
		{
			base.OnAdded();

			// This runs only after base.OnAdded and only when a creature is attached.
			if (_creature == null)
			{
				return;
			}

			var moveState = _creature.MovementState == CreatureMovementState.Run
				? CreatureMovementState.Normal
				: CreatureMovementState.None;

			_creature.ForceNextTurnMoveState(moveState);
		}
	}
}
