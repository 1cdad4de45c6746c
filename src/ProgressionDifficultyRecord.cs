/*
 * Data row keyed by completed mission count. It gives monster and item points, a player dodge
 * bonus, and caps on rooms per floor and creature group size.
 */
namespace MELLAFEN 
{
    public class ProgressionDifficultyRecord 
    {

        public int CompletedMissionNumber { get; set; }


        public int MonsterPoints { get; set; }

        public int ItemPoints { get; set; }

        public float PlayerDodgeBonus { get; set; }

        public int MaxRoomsPerFloor { get; set; }

        public int MaxCreaturesGroupSize { get; set; }

    }
}
