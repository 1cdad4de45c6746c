/*
 * Damages its creature by a fixed amount whenever the EatOrDrink player action arrives, unless the
 * effect is asleep. ShouldSleepWhenFixated returns true.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class WoundEffectEatDamage : WoundEffect
	{
		[Save]
		public int DamageValue { get; private set; }

		public override string LocalizedDesc => EffectTag;
		
		public override bool ShouldSleepWhenFixated => true;

		public override float ViewValue => DamageValue;

		public WoundEffectEatDamage()
		{
		}

		public WoundEffectEatDamage(string slotType, string parentWoundId, string effectId, int damageValue) : base(slotType, parentWoundId, effectId)
		{
			DamageValue = damageValue;
			Endless = true;
		}

		public override void PropagateAction(PlayerActionHappened actionHappened)
		{
			if (actionHappened != PlayerActionHappened.EatOrDrink)
			{
				return;
			}

			if (IsSleep)
			{
				return;
			}
			
			var damageValue = DamageValue;
			// A zero or negative amount neither flashes the view nor touches health.
			if (damageValue > 0)
			{
				_creature.Creature3dView.PlayDamageFade();

				// Setting the death reason first means a kill from the following subtraction is
				// recorded as eating damage.
				_creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.WoundEatDamage;
				_creature.CreatureData.Health.Value -= damageValue;
			}
		}
	}
}
