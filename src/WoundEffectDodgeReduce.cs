/*
 * Stores a saved dodge value as ViewValue, describes itself with the raw EffectTag, and is made
 * endless by its value constructor.
 */
namespace MELLAFEN
{
	public class WoundEffectDodgeReduce : WoundEffect
	{
		[Save]
		public float DodgeValue { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => DodgeValue;

		public WoundEffectDodgeReduce()
		{
		}

		public WoundEffectDodgeReduce(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			DodgeValue = value;
			Endless = true;
		}

	}
}
