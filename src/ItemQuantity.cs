/*
 * Serializable pair of an item id and a count, used for transformation outputs.
 */
namespace MELLAFEN
{
    [System.Serializable]
    public struct ItemQuantity
    {
        public string ItemId;
        public int Count;

        public ItemQuantity(string itemId, int count)
        {
            ItemId = itemId;
            Count = count;
        }
    }
}
