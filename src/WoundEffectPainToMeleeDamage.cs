/*
 * Holds a saved float value reported through ViewValue and described by
 * FormatHelper.SafeFormat(EffectTag); constructing it with a value makes it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectPainToMeleeDamage : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectPainToMeleeDamage()
		{
		}
		
		public WoundEffectPainToMeleeDamage(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
