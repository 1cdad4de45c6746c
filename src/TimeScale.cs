namespace MELLAFEN
{
    /// <summary>
    /// Speed of space time: stopped for a tutorial, real time, fixed multipliers, or the speed
    /// the travel curve sets.
    /// </summary>
    public enum TimeScale
    {
        TutorialPause,
        RealTime,
        X1,
        X4,
        X10,
        X100,
        DynamicTravel
    }
}
