/*
 * An endless wound effect holding an accuracy reduction amount, shown as its view value and
 * described by the plain localized tag.
 */
namespace MELLAFEN
{
    public class WoundEffectAccuracyReduce : WoundEffect
    {
        [Save]
        public float ReduceAmount { get; private set; }
        public override string LocalizedDesc => EffectTag;

        public override float ViewValue => ReduceAmount;


        public WoundEffectAccuracyReduce()
        {
        }

        public WoundEffectAccuracyReduce(string slotType, string parentWoundId, string effectId, float reduceAmount)
            : base(slotType, parentWoundId, effectId)
        {
            ReduceAmount = reduceAmount;
            Endless = true;
        }
    }
}
