/*
 * Holds a saved float value reported as ViewValue, described via
 * FormatHelper.SafeFormat(EffectTag); building it with a value marks the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectCritDamage : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectCritDamage()
		{
		}
		
		public WoundEffectCritDamage(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
