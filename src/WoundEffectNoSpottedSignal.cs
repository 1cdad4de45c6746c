/*
 * Holds no value: the constructor only marks the effect endless, and the description comes from
 * FormatHelper.SafeFormat(EffectTag).
 */
namespace MELLAFEN
{
	public class WoundEffectNoSpottedSignal : WoundEffect
	{
		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);
		
		public WoundEffectNoSpottedSignal()
		{
		}

		public WoundEffectNoSpottedSignal(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
		{
			Endless = true;
		}

	}
}
