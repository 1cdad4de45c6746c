namespace MELLAFEN
{
    /// <summary>
    /// Event that can happen when the ship arrives at an orbit in space mode.
    /// </summary>
    public class SpaceEventRecord : IngameEventRecord
    {
    }
}
