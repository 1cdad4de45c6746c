/*
 * Item record that pairs an unlock type with the list of ids it unlocks, and may be kept in a
 * vest.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class DatadiskRecord : ItemRecord, IAllowInVestRecord
    {
        public override int InventorySortOrder => 7;
        public DatadiskUnlockType UnlockType { get; set; }
        public List<string> UnlockIds { get; set; }
    }
}
