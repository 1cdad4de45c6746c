namespace MELLAFEN
{
    /// <summary>
    /// What a station offers the player on the star map.
    /// </summary>
    public enum StationStatus
    {
        NotExists,
        Peaceful,
        Mission,
        Free,
        Invited,
        LockedAfterCapture,
        NoReputationToVisit
    }
}
