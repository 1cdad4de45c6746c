namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a chance of vomiting when a move is skipped; CreatureData also sums it as the chance to skip a move.
    /// </summary>
    public class WoundEffectVomiting : WoundEffect
    {
        [Save]
        public float VomitingChance { get; private set; }

        public override float ViewValue => VomitingChance;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectVomiting()
        {
        }

        public WoundEffectVomiting(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            VomitingChance = value;
            Endless = true;
        }
    }
}
