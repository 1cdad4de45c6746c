/*
 * Stores a saved integer reduce amount, taken as given without rounding and shown as ViewValue;
 * the description is the raw EffectTag.
 */
namespace MELLAFEN
{
	public class WoundEffectLosReduce : WoundEffect
	{
		[Save]
		public int ReduceAmount { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => ReduceAmount;

		public WoundEffectLosReduce()
		{
		}

		public WoundEffectLosReduce(string slotType, string parentWoundId, string effectId, int reduceAmount) : base(slotType, parentWoundId, effectId)
		{
			ReduceAmount = reduceAmount;
			Endless = true;
		}

	}
}
