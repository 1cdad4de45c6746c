namespace MELLAFEN
{
    /// <summary>
    /// The kind of storage an item tab shows.
    /// </summary>
    public enum TabType
    {
        Inventory,
        Nymeric,
        StationCargo,
        ExchangeArea,
        CargoShuttle,
        Recycle,
        RecycleInProgress,
        RecycleFinished
    }
}
