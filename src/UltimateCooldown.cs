/*
 * Marks an ultimate cooldown of the given length, handing each turn start to the base processing
 * once attached to a creature.
 */
namespace MELLAFEN
{
    public class UltimateCooldown : BaseEffect
    {
        public UltimateCooldown()
        {
        }

        public UltimateCooldown(int duration)
        {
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
