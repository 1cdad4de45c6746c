/*
 * Repaints only cells that are already FacadeWall, giving each a tile index from the tileset's
 * GetRandomTileIndex instead of CurrentTileIndex, so a stroke over several cells can vary the
 * facade. Other cells are skipped.
 */
namespace MELLAFEN
{
    public class RandomFacadeWallBrush : CommonBrush
    {
        public override bool CanDraw(MapGrid mapGrid, CellPosition cellPosition)
        {
            var cell = mapGrid.GetCell(cellPosition);
            return cell != null && cell.Type == MapCellType.FacadeWall;
        }

        /// <summary>
        /// Paints with the tileset stored by Set.
        /// </summary>
        public override void Draw(MapGrid mapGrid, CellPosition cellPosition) => Draw(mapGrid, cellPosition, CurrentTileset);


        public override void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset)
        {
            CurrentTileset = tileset;
            var cell = mapGrid.GetCell(cellPosition);
            if (cell == null || cell.Type != MapCellType.FacadeWall)
                return;

            cell.SetTileIndex(1, (byte) CurrentTileset.GetRandomTileIndex());
            cell.SetTilesetId(1, tileset.ShortId);
        }
    }
}
