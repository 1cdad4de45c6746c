/*
 * Stores a saved float value exposed as ViewValue and describes itself through
 * FormatHelper.SafeFormat(EffectTag); the value constructor marks the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectBackpackWeight : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectBackpackWeight()
		{
		}
		
		public WoundEffectBackpackWeight(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
