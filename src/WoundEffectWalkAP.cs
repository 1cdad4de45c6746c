namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a action point cost of a walking step; MoveSystem uses the sum in place of the default of 2.
    /// </summary>
    public class WoundEffectWalkAP : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWalkAP()
        {
        }

        public WoundEffectWalkAP(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
