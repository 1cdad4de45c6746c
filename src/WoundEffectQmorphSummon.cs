namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a value of the qmorph_summon wound effect; no code reads it yet.
    /// </summary>
    public class WoundEffectQmorphSummon : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectQmorphSummon()
        {
        }

        public WoundEffectQmorphSummon(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
