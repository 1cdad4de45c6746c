/*
 * Keeps a saved crit value as ViewValue, uses the raw EffectTag as its description, and becomes
 * endless when built with a value.
 */
namespace MELLAFEN
{
	public class WoundEffectCritChance : WoundEffect
	{
		[Save]
		public float CritValue { get; private set; }

		public override string LocalizedDesc => EffectTag;
		
		public override float ViewValue => CritValue;

		public WoundEffectCritChance()
		{
		}

		public WoundEffectCritChance(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			CritValue = value;
			Endless = true;
		}
	}
}
