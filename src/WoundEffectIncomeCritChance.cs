/*
 * Stores a saved incoming crit value, reported as ViewValue, with the raw EffectTag as its
 * description; constructing it with that value also marks the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectIncomeCritChance : WoundEffect
	{
		[Save]
		public float IncomeCritValue { get; private set; }

		public override string LocalizedDesc => EffectTag;
		
		public override float ViewValue => IncomeCritValue;

		public WoundEffectIncomeCritChance()
		{
		}

		public WoundEffectIncomeCritChance(string slotType, string parentWoundId, string effectId, float incomeCritValue) : base(slotType, parentWoundId, effectId)
		{
			IncomeCritValue = incomeCritValue;
			Endless = true;
		}

	}
}
