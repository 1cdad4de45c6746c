using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Raid event that removes generated items of the listed classes for PointsRange points.
    /// </summary>
    public class ItemDespawnEventRecord : DungeonEventRecord
    {
        public List<ItemClass> ItemsClasses { get; set; }
    }
}
