/*
 * Saved state for the raid in progress and its generated locations. RaidMetadata carries the raid
 * type, the station, its own MissionWinCondition, level values and a creature id counter.
 * LocationMetadata records a location's seed, ids, event, scan flags and the rooms placed in it.
 * GeneratedRoomMetadata describes one room as a cell rectangle.
 */
namespace MELLAFEN
{
    public struct GeneratedRoomMetadata
    {
        [Save] public int PresetBinaryId;

        [Save] public int GroupId;

        [Save] public CellPosition LeftLowerCorner;

        [Save] public CellPosition RightUpperCorner;

        /// <summary>
        /// Both corners are inclusive. A room from (2,3) to (5,6) contains (5,3) but not (6,3).
        /// </summary>
        public bool ContainsPos(CellPosition cellPosition)
        {
            return cellPosition.X >= LeftLowerCorner.X && cellPosition.X <= RightUpperCorner.X &&
                   cellPosition.Y >= LeftLowerCorner.Y && cellPosition.Y <= RightUpperCorner.Y;
        }
    }

    [RegisterInState]
    public class LocationMetadata : IWrapTypeOnSave
    {
        [Save] 
        public int Seed;
        
        [Save]
        public string LocationUniqueId;
        
        [Save]
        public string LocationCustomId;

        [Save] 
        public string EventId = string.Empty;

        [Save] 
        public System.Collections.Generic.List<GeneratedRoomMetadata> GeneratedRooms =
            new System.Collections.Generic.List<GeneratedRoomMetadata>();

        [Save]
        public bool ScanExit;
        
        [Save]
        public bool ScanMonsters;

        [Save]
        public bool ScanItems;
    }

    [RegisterInState]
    public class RaidMetadata : IWrapTypeOnSave
    {
        /// <summary>
        /// Derived from RaidType and not saved separately.
        /// </summary>
        public bool StationVisit => RaidType == RaidType.Station;
        
        [Save] 
        public RaidType RaidType = RaidType.ProcMission;

        [Save]
        public string StationId = string.Empty;

        [Save] 
        public MissionWinCondition WinCondition = new MissionWinCondition();

        [Save]
        public string BramfaturaId = string.Empty;

        [Save] 
        public bool IsBaronAllowed = true;

        [Save] 
        public bool IsReversedMission;

        /// <summary>
        /// Has no Save attribute, so it is not part of the saved state.
        /// </summary>
        public GameWorldStructure World;

        [Save]
        public int QMorphosLevel;
        
        [Save]
        public int TurnNumber;

        /// <summary>
        /// Saved so that ids handed out after a load continue from where they stopped.
        /// </summary>
        [Save]
        public int CreatureIdCounter { get; private set; } = 10000;

        [Save]
        public int QMorphosMinLevel;

        [Save]
        public bool QMorphosBaronSpawned;

        [Save] public bool IsGlobalJammed;
        
        /// <summary>
        /// Reading this property increments the counter, so the first read gives 10001. Each read
        /// yields a new id, so it should not be read only for display.
        /// </summary>
        public int NextIdCounter => ++CreatureIdCounter;

        public override string ToString()
        {
            return $"RaidType: {RaidType}, StationId: {StationId}, IsReversedMission: {IsReversedMission}";
        }

        [Save]
        public string CustomStage;
    }
}
