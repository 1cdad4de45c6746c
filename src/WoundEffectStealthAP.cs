namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a action point cost of a stealth step; MoveSystem uses the sum in place of the default of 1.
    /// </summary>
    public class WoundEffectStealthAP : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectStealthAP()
        {
        }

        public WoundEffectStealthAP(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
