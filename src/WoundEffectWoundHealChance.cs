namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a chance added to the chance that a fixated wound resolves.
    /// </summary>
    public class WoundEffectWoundHealChance : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWoundHealChance()
        {
        }

        public WoundEffectWoundHealChance(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
