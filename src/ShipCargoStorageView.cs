namespace MELLAFEN
{
    /// <summary>
    /// Просто таб на корабле
    /// Отображает содержимое грузового отсека.
    /// </summary>
    public class ShipCargoStorageView : ItemsStorageView { }
}
