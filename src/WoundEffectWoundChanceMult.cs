namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a value added to the damage base of the wound chance multiplier.
    /// </summary>
    public class WoundEffectWoundChanceMult : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWoundChanceMult()
        {
        }

        public WoundEffectWoundChanceMult(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
