/*
 * Keeps a saved float value, reported through ViewValue and described via
 * FormatHelper.SafeFormat(EffectTag); building it with a value marks it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectImplantRecovery : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectImplantRecovery()
		{
		}
		
		public WoundEffectImplantRecovery(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
