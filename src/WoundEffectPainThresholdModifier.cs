/*
 * Stores a saved float pain modifier, reported as ViewValue, with the raw EffectTag as its
 * description; the value constructor marks the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectPainThresholdModifier : WoundEffect
	{
		[Save]
		public float PainModValue { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => PainModValue;

		public WoundEffectPainThresholdModifier()
		{
		}
		
		public WoundEffectPainThresholdModifier(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			PainModValue = value;
			Endless = true;
		}

	}
}
