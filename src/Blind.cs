/*
 * Timed effect with no data beyond its duration. The duration counts down by one only on calls
 * made at the creature's turn start.
 */
namespace MELLAFEN
{
    public class Blind : Buff
    {
        public Blind()
        {
        }

        public Blind(int duration)
        {
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart)
            {
                return;
            }

            base.ProcessActionPoint();
        }
    }
}
