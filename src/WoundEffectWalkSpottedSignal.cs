namespace MELLAFEN
{
    /// <summary>
    /// Endless marker effect: walking gives the player away (Player checks for it).
    /// </summary>
    public class WoundEffectWalkSpottedSignal : WoundEffect
    {
        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWalkSpottedSignal()
        {
        }

        public WoundEffectWalkSpottedSignal(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
        {
            Endless = true;
        }
    }
}
