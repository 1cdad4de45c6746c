namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a value of the trembling_whisper wound effect; no code reads it yet.
    /// </summary>
    public class WoundEffectTremblingWhisper : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectTremblingWhisper()
        {
        }

        public WoundEffectTremblingWhisper(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
