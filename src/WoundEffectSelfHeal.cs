namespace MELLAFEN
{
    /// <summary>
    /// Endless marker effect with no value (self_heal); no code reads it yet.
    /// </summary>
    public class WoundEffectSelfHeal : WoundEffect
    {
        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectSelfHeal()
        {
        }

        public WoundEffectSelfHeal(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
        {
            Endless = true;
        }
    }
}
