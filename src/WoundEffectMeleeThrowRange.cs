/*
 * Saves an integer rounded from the given float, so 2.6 becomes 3, shown as ViewValue and
 * described via FormatHelper.SafeFormat(EffectTag); it is endless.
 */
namespace MELLAFEN
{
	public class WoundEffectMeleeThrowRange : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectMeleeThrowRange()
		{
		}

		public WoundEffectMeleeThrowRange(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}
	}
}
