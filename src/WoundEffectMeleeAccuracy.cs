/*
 * Saves a float value, shown as ViewValue and placed into EffectTag with string.Format for the
 * description; the value constructor makes it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectMeleeAccuracy : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => string.Format(EffectTag, Value);

		public WoundEffectMeleeAccuracy()
		{
		}
		
		public WoundEffectMeleeAccuracy(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
