/*
 * Expiry rule: hours until an item expires and the item id it turns into.
 */
using System;

namespace MELLAFEN
{
    [Serializable]
    public class ItemExpireRecord : ConfigTableRecord
    {
        public float ExpiresAfterHours { get; set; }
        public string ConvertedItemId { get; set; }
    }
}
