/*
 * Base for items with a usage budget: a maximum and a cost per use.
 */
namespace MELLAFEN
{
    public class UsableItemRecord : ItemRecord
    {
        public int MaxUsage { get; set; }
        public int UsageCost { get; set; }
        
        /// <summary>
        /// True only while the cost is below the maximum; cost 3 with a maximum of 3 is not usable.
        /// </summary>
        public bool IsUsable => UsageCost < MaxUsage;
    }
}
