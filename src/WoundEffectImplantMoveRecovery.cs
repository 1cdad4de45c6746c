/*
 * Stores a saved float value exposed as ViewValue and described by
 * FormatHelper.SafeFormat(EffectTag); the value constructor makes the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectImplantMoveRecovery : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectImplantMoveRecovery()
		{
		}
		
		public WoundEffectImplantMoveRecovery(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
