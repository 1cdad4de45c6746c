/*
 * Saves a float value clamped to at least zero, so -3 becomes 0, shown as ViewValue and described
 * via FormatHelper.SafeFormat(EffectTag); it is endless.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectOverheat : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectOverheat()
		{
		}

		public WoundEffectOverheat(string slotType, string parentWoundId, string effectId, float value)
			: base(slotType, parentWoundId, effectId)
		{
			Value = Mathf.Max(0f, value);
			Endless = true;
		}
	}
}
