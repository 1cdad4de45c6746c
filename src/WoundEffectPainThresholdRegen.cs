/*
 * Stores a saved integer pain value rounded from the given float, so 1.6 becomes 2, shown as
 * ViewValue; the description is the raw EffectTag.
 */
namespace MELLAFEN
{
	public class WoundEffectPainThresholdRegen : WoundEffect
	{
		[Save]
		public int PainValue { get; private set; }

		public override string LocalizedDesc => EffectTag;

		public override float ViewValue => PainValue;

		public WoundEffectPainThresholdRegen()
		{
		}

		public WoundEffectPainThresholdRegen(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			PainValue = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}

	}
}
