/*
 * A buff without state that is processed only on turn starts while it has a creature.
 */
namespace MELLAFEN
{
    public class GlassSkin : Buff
    {
        public GlassSkin() { }

        public GlassSkin(int duration)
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
