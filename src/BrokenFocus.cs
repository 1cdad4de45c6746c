/*
 * A buff that holds no state and counts down only on turn starts of a creature it is attached to.
 */
namespace MELLAFEN
{
    public class BrokenFocus : Buff
    {
        public BrokenFocus() { }

        public BrokenFocus(int duration)
        {
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart) return;
            base.ProcessActionPoint();
        }
    }
}
