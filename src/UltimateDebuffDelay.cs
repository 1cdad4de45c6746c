/*
 * Waits a set number of turn starts, counting Duration down itself while Endless is set. On
 * reaching zero it calls ProcessUltimateDebuffs and clears Endless; e.g. duration 1 fires at the
 * first turn start.
 */
namespace MELLAFEN
{
    public class UltimateDebuffDelay : BaseEffect
    {
        public UltimateDebuffDelay()
        {
        }

        public UltimateDebuffDelay(int duration)
        {
            Endless = true;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || IsTurnStart == false)
                return;

            base.ProcessActionPoint();

            Duration--;

            if (Duration == 0)
            {
                _creature.ProcessUltimateDebuffs();
                Endless = false;
            }
        }
    }
}
