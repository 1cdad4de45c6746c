/*
 * When added, runs base.OnAdded and then sets the creature's health to zero, unless there is no
 * creature or it is already dead.
 */
namespace MELLAFEN
{
	public class WoundEffectDeath : WoundEffect
	{
		public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

		public WoundEffectDeath()
		{
		}

		public WoundEffectDeath(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
		{
			Endless = true;
		}

		public override void OnAdded()
		{
			base.OnAdded();

			if (_creature == null || _creature.CreatureData.Health.Dead)
			{
				return;
			}

			_creature.CreatureData.Health.Value = 0;
		}
	}
}
