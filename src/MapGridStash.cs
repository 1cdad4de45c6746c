namespace MELLAFEN
{
    /// <summary>
    /// Keeps a copy of a grid's cells so a trial placement can be undone. Restore expects a grid
    /// of the size that was saved.
    /// </summary>
    public class MapGridStash
    {
        private readonly MapGrid _stash = new MapGrid();

        public void Save(MapGrid mapGrid)
        {
            _stash.Clone(mapGrid);
        }

        public void Restore(MapGrid mapGrid)
        {
            for (var x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (var y = 0; y < mapGrid.MaxHeight; y++)
                {
                    mapGrid.GetCell(x, y).Clone(_stash.GetCell(x, y));
                }
            }
        }
    }
}
