namespace MELLAFEN
{
    /// <summary>
    /// How the player moves between two locations of a world; each kind has its own
    /// connections map. Elevators is the same transition as Lifts.
    /// </summary>
    public enum TransitionType
    {
        None,
        Lifts,
        Ladders,
        Horizontal,
        Spaceships,
        BramfaturaPortals,
        Elevators = Lifts
    }
}
