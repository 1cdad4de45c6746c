/*
 * Stores a saved float reduce amount, taken as given and shown as ViewValue, with the raw
 * EffectTag as its description; the value constructor makes it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectMeleeDmgReduce : WoundEffect
	{
		[Save]
		public float ReduceAmount { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => ReduceAmount;

		public WoundEffectMeleeDmgReduce()
		{
		}

		public WoundEffectMeleeDmgReduce(string slotType, string parentWoundId, string effectId, float reduceAmount) : base(slotType, parentWoundId, effectId)
		{
			ReduceAmount = reduceAmount;
			Endless = true;
		}

	}
}
