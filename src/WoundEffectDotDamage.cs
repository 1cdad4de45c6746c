/*
 * Deals a fixed amount of damage to its creature at each turn start unless the effect is asleep.
 * ShouldSleepWhenFixated returns true.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectDotDamage : WoundEffect
	{
		[Save]
		public int DamageValue { get; private set; }

		public override string LocalizedDesc => EffectTag;
		
		public override bool ShouldSleepWhenFixated => true;

		public override float ViewValue => DamageValue;

		public WoundEffectDotDamage()
		{
		}

		public WoundEffectDotDamage(string slotType, string parentWoundId, string effectId, int damageValue) : base(slotType, parentWoundId, effectId)
		{
			DamageValue = damageValue;
			Endless = true;
		}

		public override void ProcessActionPoint()
		{
			if (_creature == null || !IsTurnStart)
			{
				return;
			}
			
			base.ProcessActionPoint();

			if (IsSleep)
			{
				return;
			}
			
			var damageValue = DamageValue;
			// A zero or negative amount neither flashes the view nor touches health.
			if (damageValue > 0)
			{
				_creature.Creature3dView.PlayDamageFade();

				// The death reason is set before health drops, so a kill from this subtraction is
				// recorded as wound damage over time.
				_creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundDotDamage;
				_creature.CreatureData.Health.Value -= damageValue;
			}
		}
	}
}
