namespace MELLAFEN
{
    /// <summary>
    /// When a voice bank plays step sounds: on every tile, or on the first tile of each turn only.
    /// </summary>
    public enum StepPlayMode
    {
        EveryTile,
        FirstTilePerTurn
    }
}
