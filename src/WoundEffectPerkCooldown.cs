namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a perk cooldown modifier; PerkSystem adds the sum of all of them to 1 as a cooldown multiplier.
    /// </summary>
    public class WoundEffectPerkCooldown : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectPerkCooldown()
        {
        }

        public WoundEffectPerkCooldown(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
