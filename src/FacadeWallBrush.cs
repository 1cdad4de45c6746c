/*
 * Repaints only cells that are already FacadeWall, putting the brush's CurrentTileIndex and the
 * given tileset on layer 1 without changing the cell type. Other cells are skipped.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class FacadeWallBrush : CommonBrush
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

            cell.SetTileIndex(1, (byte) CurrentTileIndex);
            cell.SetTilesetId(1, tileset.ShortId);
        }
    }
}
