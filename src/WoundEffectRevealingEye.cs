namespace MELLAFEN
{
    /// <summary>
    /// Endless effect that lets the player see every monster as if spotted; it stores its value
    /// as given.
    /// </summary>
    public class WoundEffectRevealingEye : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRevealingEye()
        {
        }

        public WoundEffectRevealingEye(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
