namespace MELLAFEN
{
    /// <summary>
    /// Raid event that spawns an extra group of a faction ("VICTIM" for the mission's victim), from
    /// the plan's monster tables or from CustomUnitDropId, and may lock the doors or raise Qmorphos.
    /// </summary>
    public class MobSpawnEventRecord : DungeonEventRecord
    {
        public string FactionId { get; set; }

        public string CustomUnitDropId { get; set; }

        public CreatureAlliance AllianceType { get; set; }

        public bool BlockAllDoors { get; set; }

        public int QmorphosLevel { get; set; }
    }
}
