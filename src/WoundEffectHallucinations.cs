/*
 * Exposes its chance value as ViewValue, uses the raw EffectTag as its description, and does base
 * per-turn processing.
 */
namespace MELLAFEN
{
	/// <summary>
	/// Endless effect with a saved chance value.
	/// </summary>
	public class WoundEffectHallucinations : WoundEffect
	{
		[Save]
		public float ChanceValue { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => ChanceValue;

		public WoundEffectHallucinations()
		{
		}

		public WoundEffectHallucinations(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			ChanceValue = value;
			Endless = true;
		}


		public override void ProcessActionPoint()
		{
			// Base processing runs only at turn start; other action points are ignored.
			if (!IsTurnStart)
			{
				return;
			}
			
			base.ProcessActionPoint();
		}
	}
}
