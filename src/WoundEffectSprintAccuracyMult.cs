/*
 * Holds one float for an endless wound effect. The four-argument constructor stores the value and
 * sets Endless, ViewValue shows that value, and the description is the effect tag passed through
 * FormatHelper.SafeFormat.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a accuracy multiplier while sprinting, summed by CreatureData.
    /// </summary>
    public class WoundEffectSprintAccuracyMult : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        /// <summary>
        /// Sets nothing, so Value stays 0 here.
        /// </summary>
        public WoundEffectSprintAccuracyMult()
        {
        }

        public WoundEffectSprintAccuracyMult(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
