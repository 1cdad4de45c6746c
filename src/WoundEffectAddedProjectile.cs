/*
 * An endless wound effect holding a rounded integer count; its description inserts that count into
 * the localized tag with string.Format, e.g. a value of 1.6 stores and shows 2.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class WoundEffectAddedProjectile : WoundEffect
    {
        [Save]
        public int Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => string.Format(EffectTag, Value);

        public WoundEffectAddedProjectile()
        {
        }

        public WoundEffectAddedProjectile(string slotType, string parentWoundId, string effectId, float value)
            : base(slotType, parentWoundId, effectId)
        {
            Value = Mathf.RoundToInt(value);
            Endless = true;
        }
    }
}
