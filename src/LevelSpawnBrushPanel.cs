namespace MELLAFEN
{
    /// <summary>
    /// Options of the player spawn brush: which spawn point a click places.
    /// </summary>
    public class LevelSpawnBrushPanel : EnumBrushPanel<LevelSpawnBrushType>
    {
        public LevelSpawnBrushType CurrentBrush => Current;
    }
}
