/*
 * Adds values into a running total for the current week; NextWeek moves that total into LastWeek
 * and restarts the current week at zero.
 */
namespace MELLAFEN
{
    public struct IncomeDelta
    {
        [Save]
        public float CurrentWeek { get; private set; }
        [Save]
        public float LastWeek { get; private set; }

        public void Add(float value)
        {
            CurrentWeek += value;
        }

        public void NextWeek()
        {
            LastWeek = CurrentWeek;
            CurrentWeek = 0;
        }
    }
}
