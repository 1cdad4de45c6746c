/*
 * Boots configuration with armor class and subclass. Clone makes a copy of the record under a new
 * id.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class BootsRecord : ResistRecord, IArmorRecord
    {
        public ArmorClass ArmorClass { get; set; }
        public ArmorSubClass ArmorSubClass { get; set; }
        public override int InventorySortOrder => 5;

        public BootsRecord Clone(string id)
        {
            var result = (BootsRecord)MemberwiseClone();
            result.Id = id;
            result.RepairItemIds = SerializationHelper.MakeDeepCopy(this.RepairItemIds);
            // MemberwiseClone leaves both records pointing at one list, so a new list is built
            // here. The DmgResist entries are added unchanged, not cloned by this method.
            result.ResistSheet = new List<DmgResist>();
            foreach (var resist in this.ResistSheet)
            {
                result.ResistSheet.Add(resist);
            }
            return result;
        }
    }
}
