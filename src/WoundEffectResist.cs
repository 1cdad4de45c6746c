namespace MELLAFEN
{
    /// <summary>
    /// Endless resistance bonus to the damage type named after "resist_" in the effect id; CreatureData adds Value to the resist of that type.
    /// </summary>
    public class WoundEffectResist : WoundEffect
    {
        private const string ID_PREFIX = "resist_";

        [Save]
        public float Value { get; private set; }

        [Save]
        public string DamageType { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectResist()
        {
        }

        public WoundEffectResist(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            DamageType = effectId.StartsWith(ID_PREFIX) ? effectId.Substring(ID_PREFIX.Length) : string.Empty;
            Endless = true;
        }
    }
}
