/*
 * When added, forces the creature's next-turn move state: Normal if it is currently moving slowly,
 * otherwise None.
 */
namespace MELLAFEN
{
	public class WoundEffectNoStealth : WoundEffect
	{
		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);
		
		public WoundEffectNoStealth()
		{
		}

		public WoundEffectNoStealth(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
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

			var moveState = _creature.MovementState == CreatureMovementState.Slow
				? CreatureMovementState.Normal
				: CreatureMovementState.None;

			_creature.ForceNextTurnMoveState(moveState);
		}
	}
}
