/*
 * Transformation config that lists output item quantities. Clone gives a copy under a new id with
 * its own output list, so adding to one list leaves the other unchanged.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class ItemTransformationRecord : ConfigTableRecord
    {
        public List<ItemQuantity> OutputItems { get; set; }

        public ItemTransformationRecord Clone(string id)
        {
            var result = (ItemTransformationRecord) MemberwiseClone();
            result.Id = id;
            result.OutputItems = new List<ItemQuantity>();
            result.OutputItems.AddRange(this.OutputItems);
            return result;
        }
    }
}
