/*
 * Keeps a saved per-move damage amount and a saved previous target cell position in private
 * fields. Value and ViewValue both expose the damage, and ShouldSleepWhenFixated returns true.
 */
namespace MELLAFEN
{
	public class WoundEffectMoveDamage : WoundEffect
	{
		[Save]
		private int _damagePerMove;

		[Save]
		private CellPosition _prevTargetPosition;

		public int Value => _damagePerMove;

		public override string LocalizedDesc => EffectTag;
		
		public override bool ShouldSleepWhenFixated => true;

		public override float ViewValue => _damagePerMove;

        public WoundEffectMoveDamage()
		{
		}

		public WoundEffectMoveDamage(string slotType, string parentWoundId, string effectId, int damagePerMove) : base(slotType, parentWoundId, effectId)
		{
			_damagePerMove = damagePerMove;
			Endless = true;
		}
	}
}
