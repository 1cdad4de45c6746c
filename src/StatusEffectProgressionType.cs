namespace MELLAFEN
{
    /// <summary>
    /// How a status effect's level changes each turn.
    /// </summary>
    public enum StatusEffectProgressionType
    {
        None,
        Static,
        Increment,
        Decrement,
        PeakHold
    }
}
