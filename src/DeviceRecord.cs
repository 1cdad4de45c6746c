/*
 * Usable, stackable, expirable item record with a string-keyed use-effect table, a duration and a
 * flag for asking confirmation before use.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class DeviceRecord : UsableItemRecord, IExpirableRecord, IStackableRecord
    {
        public override int InventorySortOrder => 16;
        public bool ShowConfirmBox { get; set; }
        public Dictionary<string, float> UseEffect { get; set; }
        public int Duration { get; set; }
        public short MaxStack { get; set; }
    }
}
