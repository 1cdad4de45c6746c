namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a satiety penalty that CreatureData sums (not below -1).
    /// </summary>
    public class WoundEffectSatiety : WoundEffect
    {
        [Save]
        public float SatietyPenalty { get; private set; }

        public override float ViewValue => SatietyPenalty;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectSatiety()
        {
        }

        public WoundEffectSatiety(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            SatietyPenalty = value;
            Endless = true;
        }
    }
}
