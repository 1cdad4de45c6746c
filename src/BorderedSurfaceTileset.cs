/*
 * Chooses which tile of a bordered surface to draw on layer 1 of a cell, based on its eight
 * neighbours. ExplainTile reads the centre cell and asks ValidateCell whether each neighbour
 * counts as the same surface. It then walks an ordered chain of neighbour patterns, and the first
 * match returns a fixed index. ValidateCell combines a cell-type list, a layer-1 tileset
 * comparison and a material comparison, each switched by a serialized flag.
 */
namespace MELLAFEN
{
using System.Collections.Generic;
using UnityEngine;

public class BorderedSurfaceTileset : SurfaceTileset
{
    /// <summary>
    /// Cell types that make a neighbour valid; a type match alone is enough unless the tileset-only
    /// mode is on.
    /// </summary>
    [SerializeField]
    private List<MapCellType> _validCellTypes = new List<MapCellType>() { MapCellType.Floor };
    /// <summary>
    /// When set, a neighbour also counts as valid if its layer-1 tileset id equals the centre
    /// cell's.
    /// </summary>
    [SerializeField]
    private bool _sameTilesetCheck;
    /// <summary>
    /// When set, ValidateCell returns only the tileset comparison and ignores cell types and
    /// material; with _sameTilesetCheck off, every neighbour then fails.
    /// </summary>
    [SerializeField]
    private bool _useOnlySameTilesetCheck;
    /// <summary>
    /// When set, a type-matched neighbour must also share this tileset's material, provided its
    /// layer-1 tileset is a SurfaceTileset.
    /// </summary>
    [SerializeField]
    private bool _sameMaterialCheck;

    /// <summary>
    /// The brush offers a single index, 10, which ExplainTile also gives to a cell with no valid
    /// orthogonal neighbour.
    /// </summary>
    public override void GetTileIndexesForBrush(List<int> tileIndexes)
    {
        tileIndexes.Add(10);
    }

    public override int GetDefaultTileForBrush()
    {
        return 10;
    }

    /// <summary>
    /// A missing cell is never valid. The rules apply in this order: tileset-only mode, then the
    /// material test for type-matched cells, then type or tileset match. Example: with Floor listed
    /// and the material check on, a Floor neighbour painted with a SurfaceTileset of another
    /// material is rejected even though its type matches.
    /// </summary>
    private bool ValidateCell(MapGrid mapGrid, MapCell sourceTile, int x, int y)
    {
        MapCell targetCell = mapGrid.GetCell(x, y, true);
        if (targetCell == null)
        {
            return false;
        }
        bool cellTypeMatcher = false;
        bool targetTilesetMatcher = false;

        for (int i = 0; i < _validCellTypes.Count; i++)
        {
            if (targetCell.Type == _validCellTypes[i])
            {
                cellTypeMatcher = true;
                break;
            }
        }

        if (_sameTilesetCheck)
        {
            targetTilesetMatcher = sourceTile.GetTilesetId(1)
                == targetCell.GetTilesetId(1);
        }

        if (_useOnlySameTilesetCheck)
        {
            return _sameTilesetCheck && targetTilesetMatcher;
        }
        else if (_sameMaterialCheck && cellTypeMatcher)
        {
            // check tiles
            SurfaceTileset targetTileset = Data.Tilesets.GetByShortId(targetCell.GetTilesetId(1))
                as SurfaceTileset;
            // If the target tileset is missing or is not a SurfaceTileset, the material test is
            // skipped and the result below is used, which is then true because the type matched.
            if (targetTileset != null)
            {
                return this.MaterialType == targetTileset.MaterialType;
            }
        }
        return cellTypeMatcher || (_sameTilesetCheck && targetTilesetMatcher);
    }

    public override byte ExplainTile(int layerIndex, int x, int y, MapGrid mapGrid)
    {
        // Only layer 1 is worked out from neighbours; every other layer gets 255.
        if (layerIndex != 1)
        {
            return 255;
        }
        
        MapGrid mg = mapGrid;
        var t0 = mg.GetCell(x, y, true);

        // t1..t4 are the orthogonal neighbours at y+1, y-1, x-1 and x+1; t5..t8 are the diagonals
        // at (x-1,y+1), (x-1,y-1), (x+1,y+1) and (x+1,y-1).
        bool t1 = ValidateCell(mg, t0, x, y + 1);
        bool t2 = ValidateCell(mg, t0, x, y - 1);
        bool t3 = ValidateCell(mg, t0, x - 1, y);
        bool t4 = ValidateCell(mg, t0, x + 1, y);
        bool t5 = ValidateCell(mg, t0, x - 1, y + 1);
        bool t6 = ValidateCell(mg, t0, x - 1, y - 1);
        bool t7 = ValidateCell(mg, t0, x + 1, y + 1);
        bool t8 = ValidateCell(mg, t0, x + 1, y - 1);

        // The patterns overlap, so the first true test wins. Example: t1, t2, t4, t7 and t8 valid
        // with t3 not returns 35 at the t7/t8 side test, though the later t4 && t2 test would also
        // have matched and given 4.
        if (t1 && t2 && !t3 && !t4)
        {
            return 8;
        }
        if (t3 && t4 && !t1 && !t2)
        {
            return 25;
        }
        if (t4 && t1 && !t3 && t2 && !t7 && t8)
        {
            return 27;
        }
        if (!t4 && t1 && t3 && t2 && !t6 && t5)
        {
            return 44;
        }
        if (t4 && !t1 && t3 && t2 && !t8 && t6)
        {
            return 34;
        }
        if (t4 && t1 && t3 && !t2 && !t5 && t7)
        {
            return 40;
        }
        if (t4 && !t1 && t3 && t2 && !t6 && t8)
        {
            return 32;
        }
        if (t4 && t1 && !t3 && t2 && !t8 && t7)
        {
            return 43;
        }
        if (t4 && t1 && t3 && !t2 && !t7 && t5)
        {
            return 42;
        }
        if (!t4 && t1 && t3 && t2 && !t5 && t6)
        {
            return 28;
        }
        if (!t3 && t1 && t2 && t7 && t8)
        {
            return 35;
        }
        if (!t4 && t1 && t2 && t5 && t6)
        {
            return 36;
        }
        if (!t1 && t3 && t4 && t6 && t8)
        {
            return 33;
        }
        if (!t2 && t3 && t4 && t5 && t7)
        {
            return 41;
        }
        if (!t1 && t4 && t2 && !t3 && !t8)
        {
            return 1;
        }
        if (!t1 && t3 && t2 && !t4 && !t6)
        {
            return 3;
        }
        if (t1 && !t3 && !t2 && t4 && !t7)
        {
            return 17;
        }
        if (t1 && t3 && !t2 && !t4 && !t5)
        {
            return 19;
        }
        if (t3 && t4 && t2 && !t1)
        {
            return 18;
        }
        if (t3 && t4 && t1 && !t2)
        {
            return 2;
        }
        if (t1 && t2 && t3 && !t4)
        {
            return 9;
        }
        if (t1 && t2 && t4 && !t3 && !t7 && !t8)
        {
            return 11;
        }
        // With all four orthogonal neighbours valid, these sixteen tests pick the index from the
        // exact set of valid diagonals, one distinct index per combination: all eight gives 13, no
        // diagonals gives 7.
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && !t7 && t8)
        {
            return 31;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && !t7 && !t8)
        {
            return 39;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && t7 && !t8)
        {
            return 23;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && !t7 && !t8)
        {
            return 15;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && t7 && t8)
        {
            return 46;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && !t7 && t8)
        {
            return 38;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && t7 && t8)
        {
            return 37;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && t7 && !t8)
        {
            return 45;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && !t7 && t8)
        {
            return 30;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && t7 && !t8)
        {
            return 29;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && !t7 && !t8)
        {
            return 14;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && t7 && t8)
        {
            return 12;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && t7 && !t8)
        {
            return 21;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && !t7 && t8)
        {
            return 5;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && t7 && t8)
        {
            return 13;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && !t7 && !t8)
        {
            return 7;
        }
        // No valid orthogonal neighbour gives 10. Otherwise one of the tests below always matches:
        // corner pairs first, then a single side in the order y-1, y+1, x-1, x+1.
        if (!t4 && !t1 && !t3 && !t2)
        {
            return 10;
        }
        if (t4 && t2)
        {
            return 4;
        }
        if (t3 && t2)
        {
            return 6;
        }
        if (t3 && t1)
        {
            return 22;
        }
        if (t4 && t1)
        {
            return 20;
        }
        if (t2)
        {
            return 0;
        }
        if (t1)
        {
            return 16;
        }
        if (t3)
        {
            return 26;
        }
        if (t4)
        {
            return 24;
        }
        byte forceTile = t0.GetTileIndex(1);
        return forceTile != 255 ? forceTile : (byte)13;
    }
}
}
