/*
 * Stores a saved float value, exposed through ViewValue, and describes itself with
 * FormatHelper.SafeFormat(EffectTag); constructing it with a value also makes it endless.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectCortexAutoTrigger : WoundEffect
	{
		[Save]
		public float Value { get; private set; }

		public override float ViewValue => Value;

		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectCortexAutoTrigger()
		{
		}
		
		public WoundEffectCortexAutoTrigger(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Value = value;
			Endless = true;
		}

	}
}
