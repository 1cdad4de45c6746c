namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a perk experience modifier; PerkSystem adds the sum of all of them to 1 as an experience multiplier.
    /// </summary>
    public class WoundEffectPerkExpModifier : WoundEffect
    {
        [Save]
        public float Value { get; private set; }

        public override float ViewValue => Value;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectPerkExpModifier()
        {
        }

        public WoundEffectPerkExpModifier(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            Value = value;
            Endless = true;
        }
    }
}
