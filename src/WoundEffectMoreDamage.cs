/*
 * Stores a saved float value reported through ViewValue, with a description from
 * FormatHelper.SafeFormat(EffectTag); building it with a value marks it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectMoreDamage : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectMoreDamage()
		{
		}
		
		public WoundEffectMoreDamage(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
