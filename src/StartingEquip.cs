namespace MELLAFEN
{
    /// <summary>
    /// Starting equipment level of a difficulty preset; its value indexes the starting_items rows.
    /// </summary>
    public enum StartingEquip
    {
        Minimal,
        Standard,
        Extended
    }
}
