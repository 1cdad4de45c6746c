namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a radius added to the range at which hidden enemies are revealed.
    /// </summary>
    public class WoundEffectSpottedRadius : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectSpottedRadius()
        {
        }

        public WoundEffectSpottedRadius(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
