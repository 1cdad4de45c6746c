/*
 * Holds a saved float value reported as ViewValue and described through
 * FormatHelper.SafeFormat(EffectTag); the value constructor marks the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectItemWeight : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);
		public WoundEffectItemWeight()
		{
		}

		public WoundEffectItemWeight(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}
	}
}
