/*
 * Saves a float value, exposed as ViewValue and described by FormatHelper.SafeFormat(EffectTag);
 * the constructor taking that value makes it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectNoiseGenerator : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectNoiseGenerator()
		{
		}

		public WoundEffectNoiseGenerator(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
