namespace MELLAFEN
{
    /// <summary>
    /// A monster or item placed on a map: its config id and cell.
    /// </summary>
    public class IdAndPositionMetadata
    {
        [Save] public string Id { get; private set; }

        [Save] public CellPosition Position { get; private set; }

        public IdAndPositionMetadata()
        {
        }

        public IdAndPositionMetadata(string id, CellPosition position)
        {
            Id = id;
            Position = position;
        }
    }
}
