namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a immunity to throwback: while the creature has any of these it is not thrown back.
    /// </summary>
    public class WoundEffectThrowbackImmune : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectThrowbackImmune()
        {
        }

        public WoundEffectThrowbackImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
