/*
 * Item record table where each id maps to a CompositeItemRecord that gathers the records
 * registered under that id. A '*' as the first character of the key passed to AddRecord puts its
 * record at the front as the primary one.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [Serializable]
    public class ItemsCollection : ConfigRecordCollection<BasePickupItemRecord>
    {
        public T GetSimpleRecord<T>(string id, bool ignoreLog = true) where T : BasePickupItemRecord
        {
            var compositeItemRecord = GetRecord(id, ignoreLog) as CompositeItemRecord;
            // If the lookup gives null or a non-composite record, the as-cast leaves null and this
            // call throws.
            return compositeItemRecord.GetRecord<T>();
        }

        public override void AddRecord(string id, BasePickupItemRecord value)
        {
            bool isPrimary = id.Length > 0 && id[0] == '*';

            value.TrimId();

            var existed = GetRecord(value.Id, true);
            var composite = existed != null ? existed as CompositeItemRecord : new CompositeItemRecord(value.Id);

            if (isPrimary)
            {
                composite.Records.Insert(0, value);
            }
            else
            {
                composite.Records.Add(value);
            }
            // Only a newly created composite is registered. An existing one has already been
            // updated in place.
            if (existed == null)
            {
                base.AddRecord(value.Id, composite);
            }
        }
    }
}
