namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a action point cost of a running step; MoveSystem uses the sum in place of the default of 3.
    /// </summary>
    public class WoundEffectRunAP : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRunAP()
        {
        }

        public WoundEffectRunAP(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
