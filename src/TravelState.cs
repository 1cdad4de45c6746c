namespace MELLAFEN
{
    /// <summary>
    /// Stage of the ship's travel between locations; None while not travelling.
    /// </summary>
    public enum TravelState
    {
        None,
        Idle,
        ExitingOrbit,
        CalculatingPath,
        Travelling
    }
}
