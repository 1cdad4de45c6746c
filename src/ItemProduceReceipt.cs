/*
 * A config table record describing how an item is produced: the output item id, the required item
 * quantities and the time in hours, plus modification start cost, step, per-item grades and level
 * limit.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ItemProduceReceipt : ConfigTableRecord
    {
        public string         OutputItem { get; set; }
        public List<ItemQuantity> RequiredItems { get; set; }
        public float             ProduceTimeInHours { get; set; }

        #region Modification
        public int ModifyStartCost { get; set; }
        public float ModifyStep { get; set; }
        public Dictionary<string, int> ModifyItemsGrades { get; set; }
        public int ModifyLevelLimit { get; set; }
        #endregion
    }
}
