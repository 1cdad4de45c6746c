/*
 * Value snapshot of a faction's reputation, power and tech level. Subtracting two snapshots gives
 * the change in each field, for example power 12 minus 9 gives 3.
 */
namespace MELLAFEN
{
    public struct FactionStatsSnapshot
    {
        public float Reputation;
        public int Power;
        public float TechLevel;
        public static FactionStatsSnapshot operator -(FactionStatsSnapshot a, FactionStatsSnapshot b)
        {
            return new FactionStatsSnapshot
            {
                Reputation = a.Reputation - b.Reputation,
                Power = a.Power - b.Power,
                TechLevel = a.TechLevel - b.TechLevel
            };
        }
    }
}
