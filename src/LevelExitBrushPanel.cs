namespace MELLAFEN
{
    /// <summary>
    /// Options of the level exit brush: which exit a click places.
    /// </summary>
    public class LevelExitBrushPanel : EnumBrushPanel<LevelExitBrushType>
    {
        public LevelExitBrushType CurrentBrush => Current;
    }
}
