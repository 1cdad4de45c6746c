/*
 * Paints blood decals onto facade walls and floor cells, storing the liquid colour and amount on
 * the cell alongside the tile.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BloodBrush : CommonBrush
    {
        public override bool CanDraw(MapGrid mapGrid, CellPosition cellPosition)
        {
            var cell = mapGrid.GetCell(cellPosition);
            return cell != null && (cell.Type == MapCellType.FacadeWall || cell.IsFloor);
        }

        public override void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset, int layer,
            byte tileIndex)
        {
            var cell = mapGrid.GetCell(cellPosition);
            if (cell == null) return;
            // The tileset is expected to be a BloodTileset; its Color and per-tile volume set the
            // cell's liquid fields.
            var bloodTileset = tileset as BloodTileset;
            cell.SetTileIndex(layer, tileIndex);
            cell.LiquidType = bloodTileset.Color;
            // The level is clamped to at least 1, so a tile whose volume is 0 still stores a level
            // of 1.
            cell.LiquidLevel = (byte) Mathf.Max(bloodTileset.GetVolumeByTile(tileIndex), 1);
        }
    }
}
