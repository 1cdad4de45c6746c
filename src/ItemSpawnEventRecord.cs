using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Raid event that spawns extra items drawn from ItemsIds for PointsRange points.
    /// </summary>
    public class ItemSpawnEventRecord : DungeonEventRecord
    {
        public List<string> ItemsIds { get; set; }
    }
}
