/*
 * An endless wound effect holding a float wound chance multiplier, shown unrounded as its view
 * value and described through FormatHelper.SafeFormat on its localized tag.
 */
namespace MELLAFEN
{
    public class WoundEffectAddedWoundChanceMult : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectAddedWoundChanceMult()
        {
        }

        public WoundEffectAddedWoundChanceMult(string slotType, string parentWoundId, string effectId, float value)
            : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
