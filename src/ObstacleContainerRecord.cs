using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class ObstacleContainerRecord : ConfigTableRecord
    {
        public bool UseForSpawnItems { get; set; }
        /// <summary>
        /// Range the storage size is picked from.
        /// </summary>
        public IntRange StorageSize { get; set; }
        public bool DropItemsOnHealthChanged { get; set; }
        public List<ItemClass> AllowedItemClasses { get; set; }        
        public string ManualDropId { get; set; }
        /// <summary>
        /// Range for how many ManualDropId items are dropped.
        /// </summary>
        public IntRange ManualDropItemCount { get; set; }
    }
}
