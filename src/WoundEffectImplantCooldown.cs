/*
 * Saves an integer rounded from the given float by Mathf.RoundToInt, shown as ViewValue and
 * described via FormatHelper.SafeFormat(EffectTag); the value constructor makes it endless.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectImplantCooldown : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectImplantCooldown()
		{
		}
		
		public WoundEffectImplantCooldown(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = Mathf.RoundToInt(value);
			Endless = true;
		}
	}
}
