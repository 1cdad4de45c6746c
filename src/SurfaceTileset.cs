/*
 * Plain surface tileset: the brush offers every tile, layer 1 keeps the index already stored in
 * the cell, and other layers get 255.
 */
namespace MELLAFEN
{
    using System.Collections.Generic;
    using UnityEngine;

    public class SurfaceTileset : BaseTileset
    {
        [SerializeField]
        private MapCellType _surfaceType = MapCellType.Floor;
        [SerializeField]
        private SurfaceMaterialType _materialType;

        public MapCellType SurfaceType => _surfaceType;
        public SurfaceMaterialType MaterialType => _materialType;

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
