/*
 * Armor record with resists, class and subclass, and a hide-hair flag.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class HelmetRecord : ResistRecord, IArmorRecord
    {
        public ArmorClass ArmorClass { get; set; }
        public ArmorSubClass ArmorSubClass { get; set; }
        public bool HideHair { get; set; }
        public override int InventorySortOrder => 3;

        /// <summary>
        /// MemberwiseClone copies references, so the repair-id list gets its own copy and
        /// ResistSheet a new list. Adding or removing entries on the clone's lists then leaves the
        /// source record's lists unchanged.
        /// </summary>
        public HelmetRecord Clone(string id)
        {
            var result = (HelmetRecord)MemberwiseClone();

            result.Id = id;
            result.RepairItemIds = SerializationHelper.MakeDeepCopy(RepairItemIds);

            result.ResistSheet = new List<DmgResist>();
            foreach (var resist in ResistSheet)
            {
                result.ResistSheet.Add(resist);
            }
            return result;
        }
    }
}
