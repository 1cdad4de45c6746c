/*
 * Tileset whose brush can paint any of its tiles and whose layer-1 index is whatever the cell
 * already stores, with no neighbour logic. Every other layer gets 255.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class FacadeWallTileset : BaseTileset
    {
        public override void GetTileIndexesForBrush(List<int> tileIndexes)
        {
            for (int i = 0; i < Tiles.Length; i++)
            {
                tileIndexes.Add(i);
            }
        }

        public override int GetDefaultTileForBrush()
        {
            return 0;
        }

        public override byte ExplainTile(int layerIndex, int x, int y, MapGrid mapGrid)
        {
            if (layerIndex != 1)
            {
                return 255;
            }
            
            return mapGrid.GetCell(x, y, true).GetTileIndex(1);
        }
    }
}
