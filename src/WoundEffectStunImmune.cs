namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a immunity to stun: while the creature has any of these it is not stunned.
    /// </summary>
    public class WoundEffectStunImmune : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectStunImmune()
        {
        }

        public WoundEffectStunImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
