namespace MELLAFEN
{
    /// <summary>
    /// All random events of every kind, keyed by id.
    /// </summary>
    public class EventCollection : ConfigRecordCollection<IngameEventRecord>
    {
        /// <summary>
        /// False when the id is unknown or its event is not a T.
        /// </summary>
        public bool TryGet<T>(string id, out T record) where T : IngameEventRecord
        {
            record = string.IsNullOrEmpty(id) ? null : GetRecord(id) as T;
            return record != null;
        }
    }
}
