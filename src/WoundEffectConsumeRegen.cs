/*
 * Holds no value of its own: the constructor ignores its float argument and only marks the effect
 * endless.
 */
namespace MELLAFEN
{
	public class WoundEffectConsumeRegen : WoundEffect
	{
		public override string LocalizedDesc => EffectTag;

		public WoundEffectConsumeRegen()
		{
		}

		public WoundEffectConsumeRegen(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			Endless = true;
		}

	}
}
