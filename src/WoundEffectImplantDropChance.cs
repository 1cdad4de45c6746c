/*
 * Holds a saved float value reported as ViewValue, with a description from
 * FormatHelper.SafeFormat(EffectTag); constructing it with a value marks it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectImplantDropChance : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectImplantDropChance()
		{
		}
		
		public WoundEffectImplantDropChance(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
