/*
 * Restores a fixed amount of health to its creature at each turn start, with the amount rounded
 * from the float given at construction.
 */
namespace MELLAFEN
{
	public class WoundEffectPassiveRegen : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectPassiveRegen()
		{
		}

		public WoundEffectPassiveRegen(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}
		
		public override void ProcessActionPoint()
		{
			if (_creature == null || !IsTurnStart)
			{
				return;
			}
			
			base.ProcessActionPoint();
			// This runs after base processing, and nothing happens when there is no creature or
			// outside turn start.
			_creature.CreatureData.Health.Restore(Value, false);
		}
	}
}
