namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a regeneration efficacy modifier; CreatureData adds the sum to 1 (not below 0).
    /// </summary>
    public class WoundEffectRegenEfficacy : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRegenEfficacy()
        {
        }

        public WoundEffectRegenEfficacy(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
