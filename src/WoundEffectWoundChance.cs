namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a chance added to the chance of receiving a wound.
    /// </summary>
    public class WoundEffectWoundChance : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWoundChance()
        {
        }

        public WoundEffectWoundChance(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
