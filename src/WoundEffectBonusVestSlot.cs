/*
 * Stores a saved integer rounded from the float passed in and marks the effect endless. Its add
 * and remove hooks reach the base class only when the effect sits on a Player; on any other
 * creature, or none, they do nothing.
 */
namespace MELLAFEN
{
	public class WoundEffectBonusVestSlot : WoundEffect
	{
		[Save]
		public int Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectBonusVestSlot() { }
	    public WoundEffectBonusVestSlot(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
		{
			// Rounds to the nearest integer, so 1.6 becomes 2.
			Value = UnityEngine.Mathf.RoundToInt(value);
			Endless = true;
		}

        public override void OnAdded()
        {
			if (_creature == null || _creature is not Player)
				return;	//not for NPCs.

            base.OnAdded();
        }

        public override void OnRemoved()
        {
			if (_creature == null || _creature is not Player)
				return;	//not for NPCs.

            base.OnRemoved();
        }

    }
}
