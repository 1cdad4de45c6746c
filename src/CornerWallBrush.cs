/*
 * Classifies wall cells on layer 1 as either FacadeWall or plain Wall from their vertical
 * neighbours. A wall counts as facade when the cell at y - 1 is floor-type or a closed door, and
 * the cell at y + 1 is a Wall or off the grid. CheckNeighbourFacadeWalls reapplies this rule to a
 * block around a cell, while Draw repaints one cell and keeps that cell's existing tileset when it
 * is a wall surface. Draw temporarily overwrites CurrentTileset, CurrentTileIndex and
 * _drawDefaultFacadeWall and restores them afterwards, so the brush can be reused cell after cell,
 * as SurfaceBrush does.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class CornerWallBrush : CommonBrush
    {
        /// <summary>
        /// When true, facade cells get tile 47. The two-argument Draw clears it to keep a facade
        /// cell's current tile index, and sets it back after the call.
        /// </summary>
        private bool _drawDefaultFacadeWall = true;

        /// <summary>
        /// Walks a 5-wide, 4-tall block, with x from X - 2 to X + 2 and y from Y + 1 down to Y - 2.
        /// Each wall-surface cell that has a cell at y - 1 is either demoted to Wall or promoted to
        /// FacadeWall with tile 47. Any tileset written to layer 1 comes from the center cell.
        /// </summary>
        public void CheckNeighbourFacadeWalls(MapGrid mapGrid, CellPosition cellPosition)
        {
            var center = mapGrid.GetCell(cellPosition);
            if (center == null)
                return;
            for (var x = cellPosition.X - 2; x <= cellPosition.X + 2; x++)
            {
                for (var y = cellPosition.Y + 1; y >= cellPosition.Y - 2; y--)
                {
                    //surface check
                    var cell = mapGrid.GetCell(x, y);
                    if (cell == null)
                        continue;
                    if (!cell.IsWallSurfaceType)
                        continue;

                    //top-bottom check
                    var neighbourTop = mapGrid.GetCell(x, y - 1);
                    var neighbourBottom = mapGrid.GetCell(x, y + 1);
                    if (neighbourTop == null)
                        continue;

                    // When the facade rule fails, a wall-surface cell that is not already Wall
                    // becomes Wall with tile 0 and the center cell's layer-1 tileset. A cell that
                    // is already Wall is left untouched.
                    if ((!neighbourTop.IsFloorSurfaceType && neighbourTop.Type != MapCellType.ClosedDoor)
                        || (neighbourBottom != null && neighbourBottom.Type != MapCellType.Wall))
                    {
                        if (cell.Type != MapCellType.Wall)
                        {
                            cell.Type = MapCellType.Wall;
                            cell.SetTileIndex(1, 0);
                            cell.SetTilesetId(1, center.GetTilesetId(1));
                        }

                        continue;
                    }

                    //backgound layer check
                    if (cell.GetTilesetId(1) != center.GetTilesetId(1))
                        continue;

                    cell.Type = MapCellType.FacadeWall;
                    cell.SetTileIndex(1, 47);
                    cell.SetTilesetId(1, center.GetTilesetId(1));
                }
            }
        }

        public override void Draw(MapGrid mapGrid, CellPosition cellPosition)
        {
            var cell = mapGrid.GetCell(cellPosition);
            if (cell == null)
                return;

            // The brush state is saved here so it can be restored after the call, whichever branch
            // is taken.
            var baseTileset = CurrentTileset;
            var originalTileset = Data.Tilesets.GetByShortId(cell.GetTilesetId(1));
            var baseTileIndex = CurrentTileIndex;

            // An existing wall-surface cell whose layer-1 tileset is known is repainted with that
            // tileset instead of the brush's. A facade cell that still meets the facade rule also
            // keeps its own tile index. A facade cell that no longer meets the rule falls back to
            // the brush's tileset.
            if (originalTileset != null && cell.IsWallSurfaceType)
            {
                CurrentTileset = originalTileset;
                if (cell.Type == MapCellType.FacadeWall)
                {
                    var neighbourTop = mapGrid.GetCell(cellPosition.X, cellPosition.Y - 1);
                    var neighbourBottom = mapGrid.GetCell(cellPosition.X, cellPosition.Y + 1);

                    if (neighbourTop != null && (neighbourTop.IsFloorSurfaceType || neighbourTop.Type == MapCellType.ClosedDoor)
                        && (neighbourBottom == null || neighbourBottom.Type == MapCellType.Wall))
                    {
                        _drawDefaultFacadeWall = false;
                        CurrentTileIndex = cell.GetTileIndex(1);
                    }
                    else
                    {
                        CurrentTileset = baseTileset;
                    }
                }
            }

            Draw(mapGrid, cellPosition, CurrentTileset);

            // Restoring matters because the three-argument Draw reads these fields; without it,
            // the next call would paint with this cell's tileset and index.
            CurrentTileset = baseTileset;
            CurrentTileIndex = baseTileIndex;
            _drawDefaultFacadeWall = true;
        }

        /// <summary>
        /// Sets the layer-1 tileset, then applies the facade rule. A match makes the cell
        /// FacadeWall, with tile 47, or with CurrentTileIndex when _drawDefaultFacadeWall is false.
        /// Otherwise the cell becomes Wall with CurrentTileIndex.
        /// </summary>
        public override void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset)
        {
            CurrentTileset = tileset;
            var cell = mapGrid.GetCell(cellPosition);
            if (cell == null)
                return;

            var neighbourTop = mapGrid.GetCell(cellPosition.X, cellPosition.Y - 1);
            var neighbourBottom = mapGrid.GetCell(cellPosition.X, cellPosition.Y + 1);

            cell.SetTilesetId(1, tileset.ShortId);
            if (neighbourTop != null && (neighbourTop.IsFloorSurfaceType || neighbourTop.Type == MapCellType.ClosedDoor)
                && (neighbourBottom == null || neighbourBottom.Type == MapCellType.Wall))
            {
                cell.Type = MapCellType.FacadeWall;
                cell.SetTileIndex(1, _drawDefaultFacadeWall ? (byte) 47 : (byte) CurrentTileIndex);
                return;
            }

            cell.Type = MapCellType.Wall;
            // The tile index is stored as a byte, so the brush's index should lie in 0 to 255.
            cell.SetTileIndex(1, (byte) CurrentTileIndex);
        }
    }
}
