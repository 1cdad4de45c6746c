/*
 * Stores a float and the damage type cut from the effect id, marks the effect endless, shows the
 * float through ViewValue, and describes itself with the effect tag through
 * FormatHelper.SafeFormat.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Endless immunity to wounds of the damage type named after "wound_immune_" in the effect id.
    /// </summary>
    public class WoundEffectWoundImmune : WoundEffect
    {
        private const string ID_PREFIX = "wound_immune_";

        [Save]
        public float Value { get; private set; }

        [Save]
        public string DamageType { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectWoundImmune()
        {
        }

        public WoundEffectWoundImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            // For example, "wound_immune_fire" gives "fire"; an id without the prefix gives an
            // empty type.
            DamageType = effectId.StartsWith(ID_PREFIX) ? effectId.Substring(ID_PREFIX.Length) : string.Empty;
            Endless = true;
        }
    }
}
