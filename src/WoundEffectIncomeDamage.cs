/*
 * Stores a saved float damage value as ViewValue and uses the raw EffectTag as its description;
 * the value constructor makes the effect endless.
 */
namespace MELLAFEN
{
	public class WoundEffectIncomeDamage : WoundEffect
	{
		[Save]
		public float DamageValue { get; private set; }

		public override string LocalizedDesc => EffectTag;
		
		public override float ViewValue => DamageValue;

		public WoundEffectIncomeDamage()
		{
		}

		public WoundEffectIncomeDamage(string slotType, string parentWoundId, string effectId, float damageValue) : base(slotType, parentWoundId, effectId)
		{
			DamageValue = damageValue;
			Endless = true;
		}

	}
}
