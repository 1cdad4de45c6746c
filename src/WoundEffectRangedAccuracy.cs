namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a ranged accuracy bonus that CreatureData adds to the ranged accuracy bonus.
    /// </summary>
    public class WoundEffectRangedAccuracy : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRangedAccuracy()
        {
        }

        public WoundEffectRangedAccuracy(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
