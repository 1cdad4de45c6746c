/*
 * Holds a dodge value. On each turn start it drops Duration by one itself instead of calling base
 * processing, and it does not check for a creature.
 */
namespace MELLAFEN
{
    public class DodgeReduce : Buff
    {
        [Save]
        public float DodgeValue { get; private set; }

        public DodgeReduce() { }

        public DodgeReduce(float value, int duration)
        {
            DodgeValue = value;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (IsTurnStart)
            {
                Duration--;
            }
        }
    }
}
