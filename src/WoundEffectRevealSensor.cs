namespace MELLAFEN
{
    /// <summary>
    /// Endless effect that lets the player see monsters revealed by sensors; it stores its value
    /// as given.
    /// </summary>
    public class WoundEffectRevealSensor : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRevealSensor()
        {
        }

        public WoundEffectRevealSensor(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
