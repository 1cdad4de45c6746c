namespace MELLAFEN
{
    /// <summary>
    /// Endless marker effect: running gives the player away (Player checks for it).
    /// </summary>
    public class WoundEffectRunSpottedSignal : WoundEffect
    {
        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectRunSpottedSignal()
        {
        }

        public WoundEffectRunSpottedSignal(string slotType, string parentWoundId, string effectId) : base(slotType, parentWoundId, effectId)
        {
            Endless = true;
        }
    }
}
