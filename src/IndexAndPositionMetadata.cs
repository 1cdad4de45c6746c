namespace MELLAFEN
{
    /// <summary>
    /// A numbered level entry or exit and its cell.
    /// </summary>
    public class IndexAndPositionMetadata
    {
        [Save] public int Index { get; private set; }

        [Save] public CellPosition Position { get; private set; }

        public IndexAndPositionMetadata()
        {
        }

        public IndexAndPositionMetadata(int index, CellPosition position)
        {
            Index = index;
            Position = position;
        }
    }
}
