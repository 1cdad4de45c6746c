/*
 * Plain config row with a tech level, the experience needed to level up and a mission count limit.
 */
namespace MELLAFEN
{
    public class TechLevelRecord
    {
        public int TechLevel { get; set; }
        public float ExperienceToLevelUp { get; set; }
        public int MaxMissionsСount { get; set; }
    }
}
