namespace MELLAFEN
{
    /// <summary>
    /// Stage of the ship's travel between locations; None (also named Idle) while not travelling.
    /// </summary>
    public enum TravelState
    {
        None,
        Idle = None,
        ExitingOrbit,
        CalculatingPath,
        Travelling
    }
}
