/*
 * Wraps one scatter angle modifier as an endless wound effect, with its saved Value shown through
 * ViewValue.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a scatter angle modifier, summed by CreatureData.
    /// </summary>
    public class WoundEffectScatterAngle : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectScatterAngle()
        {
        }

        public WoundEffectScatterAngle(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            // Endless is set only here; the parameterless constructor leaves it unset.
            Endless = true;
        }
    }
}
