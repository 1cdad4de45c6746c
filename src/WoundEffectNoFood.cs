/*
 * The float argument is ignored: the constructor only marks the effect endless, and the
 * description comes from FormatHelper.SafeFormat(EffectTag).
 */
namespace MELLAFEN
{
	public class WoundEffectNoFood : WoundEffect
	{
		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);
		
		public WoundEffectNoFood()
		{
		}

		public WoundEffectNoFood(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Endless = true;
		}

	}
}
