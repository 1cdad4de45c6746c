/*
 * Keeps a saved float value as ViewValue, described through FormatHelper.SafeFormat(EffectTag);
 * the constructor taking the value makes the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectMoreResist : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectMoreResist()
		{
		}
		
		public WoundEffectMoreResist(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
