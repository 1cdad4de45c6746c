/*
 * Saves an integer rounded from the given float, shown as ViewValue and inserted into EffectTag
 * through string.Format; the value constructor makes the effect endless.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectMultiHit : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => string.Format(EffectTag, Value);

		public WoundEffectMultiHit()
		{
		}
		
		public WoundEffectMultiHit(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}

	}
}
