/*
 * Turns an effect id into an endless immunity to one status effect, saving both the stripped
 * status id and the given value.
 */
namespace MELLAFEN
{
    /// <summary>
    /// Endless immunity to the status effect named after "status_immune_" in the effect id.
    /// </summary>
    public class WoundEffectStatusImmune : WoundEffect
    {
        private const string ID_PREFIX = "status_immune_";

        [Save]
        public float Value { get; private set; }

        [Save]
        public string StatusId { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectStatusImmune()
        {
        }

        public WoundEffectStatusImmune(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            // For example "status_immune_poison" gives StatusId "poison"; an id lacking the prefix
            // gives an empty StatusId, not the whole id.
            StatusId = effectId.StartsWith(ID_PREFIX) ? effectId.Substring(ID_PREFIX.Length) : string.Empty;
            Endless = true;
        }
    }
}
