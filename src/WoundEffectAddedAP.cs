/*
 * An endless wound effect holding an integer rounded from its constructor argument, e.g. 1.4
 * becomes 1, with a description passed through FormatHelper.SafeFormat.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class WoundEffectAddedAP : WoundEffect
    {
        [Save]
        public int Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectAddedAP()
        {
        }

        public WoundEffectAddedAP(string slotType, string parentWoundId, string effectId, float value)
            : base(slotType, parentWoundId, effectId)
        {
            Value = Mathf.RoundToInt(value);
            Endless = true;
        }
    }
}
