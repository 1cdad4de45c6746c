namespace MELLAFEN
{
    /// <summary>
    /// Endless effect storing a value that QmorphosController adds, rounded, to the quasimorphosis growth of each turn.
    /// </summary>
    public class WoundEffectQmorph : WoundEffect
    {
        [Save]
        public float QmorphValue { get; private set; }

        public override float ViewValue => QmorphValue;

        public override string LocalizedDesc => FormatHelper.SafeFormat(EffectTag);

        public WoundEffectQmorph()
        {
        }

        public WoundEffectQmorph(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            QmorphValue = value;
            Endless = true;
        }
    }
}
