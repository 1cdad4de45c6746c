/*
 * Saves an integer rounded from the given float, shown as ViewValue and inserted into EffectTag
 * via string.Format; the value constructor makes it endless.
 */
namespace MELLAFEN
{
	public class WoundEffectFirearmRange : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => string.Format(EffectTag, Value);

		public WoundEffectFirearmRange()
		{
		}

		public WoundEffectFirearmRange(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}
	}
}
