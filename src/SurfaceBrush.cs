/*
 * Paints a surface tile on layer 1 and sets the cell type from the SurfaceTileset. When a
 * CornerWallBrush was supplied and the check is not switched off, it then redraws nearby wall
 * cells so their facade or plain wall state follows the change.
 */
namespace MELLAFEN
{
    public class SurfaceBrush : CommonBrush
    {
        private readonly CornerWallBrush _cornerWallBrush;
        private bool _ignoreFacadeWallCheck;

        public SurfaceBrush(CornerWallBrush cornerWallBrush = null)
        {
            _cornerWallBrush = cornerWallBrush;
        }

        public void SetIgnoreFacadeWallCheck(bool value) => _ignoreFacadeWallCheck = value;

        public override void Draw(MapGrid mapGrid, CellPosition cellPosition) => Draw(mapGrid, cellPosition, CurrentTileset);

        public override void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset)
        {
            CurrentTileset = tileset;
            var cell = mapGrid.GetCell(cellPosition);
            if (cell == null)
                return;

            // The tileset must be a SurfaceTileset, since its SurfaceType becomes the cell type.
            var surfaceTileset = tileset as SurfaceTileset;
            cell.SetTileIndex(1, (byte) CurrentTileIndex);
            cell.SetTilesetId(1, tileset.ShortId);
            cell.Type = surfaceTileset.SurfaceType;

            if (_cornerWallBrush != null && !_ignoreFacadeWallCheck)
            {
                // Covers x - 1 to x + 1 and y + 2 down to y - 1. This includes the cells directly
                // above and below, whose facade test reads this cell. The painted cell itself is
                // excluded by reference comparison.
                for (var x = cellPosition.X - 1; x <= cellPosition.X + 1; x++)
                {
                    for (var y = cellPosition.Y + 2; y >= cellPosition.Y - 1; y--)
                    {
                        MapCell neighbourCell = mapGrid.GetCell(x, y);
                        if (neighbourCell != null && neighbourCell.IsWallSurfaceType && neighbourCell != cell)
                            _cornerWallBrush.Draw(mapGrid, new CellPosition(x, y));
                    }
                }
            }
        }
    }
}
