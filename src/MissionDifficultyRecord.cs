/*
 * Data row that maps a difficulty rating to per-stage monster and item points and to min/max
 * ranges for stages, rooms and corridors.
 */
namespace MELLAFEN 
{
    public class MissionDifficultyRecord 
    {
        public int DifficultyRating { get; set; }

        public int MonsterPointsPerStage { get; set; }

        public int ItemPointsPerStage { get; set; }

        public int MinStages { get; set; }

        public int MaxStages { get; set; }

        public int MinRooms { get; set; }

        public int MaxRooms { get; set; }

        public int MinCorridors { get; set; }

        public int MaxCorridors { get; set; }
    }
}
