namespace MELLAFEN
{
    /// <summary>
    /// Options of the erase brush: what a click clears from the cell.
    /// </summary>
    public class EraseBrushPanel : EnumBrushPanel<ClearBrushType>
    {
        public ClearBrushType CurrentClearBrush => Current;
    }
}
