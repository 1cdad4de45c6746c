/*
 * Changes its creature's maximum health by a saved amount, rounded from the given value, when
 * added, and applies the opposite amount when removed.
 */
namespace MELLAFEN
{
	public class WoundEffectMaxHealth : WoundEffect
	{
		[Inject(false)] private readonly MagnumProgression _magnumProgression;
		
		[Save]
		public int MaxHealthPenalty { get; private set; }

		public override string LocalizedDesc => EffectTag;

        public override float ViewValue => MaxHealthPenalty;

        public WoundEffectMaxHealth()
		{
		}

		public WoundEffectMaxHealth(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			MaxHealthPenalty = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}

        public override void OnAdded()
        {
            // A negative amount from an augment is set to zero when AugStationNoHealthDebuff is
            // on. Because this happens before the creature check, later removal also applies zero.
            if (_magnumProgression.AugStationNoHealthDebuff && FromAugment && MaxHealthPenalty < 0)
            {
                MaxHealthPenalty = 0;
            }

            if (_creature == null)
            {
                return;
            }

            // With an amount of -10, adding passes -10 here and removal passes +10.
            _creature.CreatureData.Health.IncreaseMaxHealth(MaxHealthPenalty, false);
            base.OnAdded();
        }

        public override void OnRemoved()
        {
            if (_creature == null)
            {
                return;
            }

            _creature.CreatureData.Health.IncreaseMaxHealth(-MaxHealthPenalty, false);
            base.OnRemoved();
        }
    }
}
