/*
 * Keeps a saved float value, reported as ViewValue, with a description from
 * FormatHelper.SafeFormat(EffectTag); the value constructor makes the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectBurnImmune : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectBurnImmune()
		{
		}

		public WoundEffectBurnImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
