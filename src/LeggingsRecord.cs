/*
 * Armor record with resists, class and subclass. Clone returns a copy under a new id, with its own
 * repair-id list and a new ResistSheet list, so list edits on the copy leave the source's lists
 * unchanged.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class LeggingsRecord : ResistRecord, IArmorRecord
    {
        public ArmorClass ArmorClass { get; set; }
        public ArmorSubClass ArmorSubClass { get; set; }
        public override int InventorySortOrder => 4; 
        
        public LeggingsRecord Clone(string id)
        {
            var result = (LeggingsRecord)MemberwiseClone();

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
