namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a reload duration modifier in turns, summed by Player when reloading.
    /// </summary>
    public class WoundEffectReloadDuration : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectReloadDuration()
        {
        }

        public WoundEffectReloadDuration(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
