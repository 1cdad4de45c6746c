namespace MELLAFEN
{
    /// <summary>
    /// Which storage Inventory tries first when putting an item away.
    /// </summary>
    public enum StoragePriority
    {
        Backpack,
        Vest
    }
}
