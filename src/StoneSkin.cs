/*
 * A timed buff carrying an integer Value; it passes each action point to the base processing only
 * at turn start and only once attached to a creature.
 */
namespace MELLAFEN
{
    public class StoneSkin : Buff
    {
        [Save]
        public int Value { get; private set; }


        public StoneSkin()
        {
        }

        public StoneSkin(int duration, int value)
        {
            Value = value;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || IsTurnStart == false)
                return;

            base.ProcessActionPoint();
        }
    }
}
