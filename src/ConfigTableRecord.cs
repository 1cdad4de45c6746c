/*
 * Holds a record's id, which ToString returns, plus an optional Unity object; TrimId rewrites the
 * id through ParseHelper.ParseId.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace MELLAFEN
{
    public class ConfigTableRecord
    {
        public string Id { get; protected set; }

        public Object ContentDescriptor { get; set; }

        public override string ToString()
        {
            return Id;
        }

        public void TrimId()
        {
            Id = ParseHelper.ParseId(Id);
        }
    }
}
