/*
 * A timed, explicitly non-endless marker whose action points reach the base processing only at
 * turn start once it is on a creature.
 */
namespace MELLAFEN
{
    public class UltimateUsageDelay : BaseEffect
    {
        public UltimateUsageDelay()
        {
        }

        public UltimateUsageDelay(int duration)
        {
            Endless = false;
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
