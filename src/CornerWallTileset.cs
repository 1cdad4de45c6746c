/*
 * Chooses the layer-1 tile of a wall cell from which of its eight neighbours are Floor, after
 * sending FacadeWall cells straight to the facade index. The neighbour tests, their order and
 * their returned numbers are the same as in BorderedSurfaceTileset.ExplainTile, written here as
 * named constants, so both tilesets lay out their indexes identically. The difference is that a
 * neighbour counts only when MapGrid.IsCell reports it as Floor, with no configurable rules. The
 * brush offers only index 10, the isolated-cell tile.
 */
namespace MELLAFEN
{
using System.Collections.Generic;
using UnityEngine;

public class CornerWallTileset : BaseTileset
{
    /// <summary>
    /// Index drawn for every cell of type FacadeWall, whatever its neighbours are.
    /// </summary>
    public const byte DefaultFacadeWall = 47;
    /// <summary>
    /// Each name below is returned by one branch of ExplainTile; InnerCenter also serves as the
    /// final fallback.
    /// </summary>
    private const byte InnerCenter = 13;
    private const byte RightDown = 4;
    private const byte LeftRight = 8;
    private const byte FloorDown = 0;
    private const byte FloorUpDownLeftRight = 7;
    private const byte FloorLeftRightDown = 18;
    private const byte FloorSingleCenter = 10;
    private const byte WallLeft = 35;
    private const byte ForkRight = 14;
    private const byte OppositeFork = 29;
    private const byte HalfForkLeftDown = 46;
    private const byte TripleForkRightUp = 23;
    private const byte Triangle1WallLeft = 27;
    private const byte Triangle2WallUp = 32;
    private const byte Triangle3RightDown = 1;
    private const byte LeftDown = 6;
    private const byte RightUp = 20;
    private const byte LeftUp = 22;
    private const byte FloorRight = 24;
    private const byte FloorLeft = 26;
    private const byte FloorUp = 16;
    private const byte UpDown = 25;
    private const byte WallUp = 33;
    private const byte WallDown = 41;
    private const byte WallRight = 36;
    private const byte OppositeForkInv = 30;
    private const byte FloorLeftRightUp = 2;
    private const byte FloorUpDownRight = 11;
    private const byte FloorUpDownLeft = 9;
    private const byte ForkLeft = 12;
    private const byte ForkUp = 5;
    private const byte ForkDown = 21;
    private const byte HalfForkRightDown = 45;
    private const byte HalfForkLeftUp = 37;
    private const byte HalfForkRightUp = 38;
    private const byte TripleForkLeftUp = 15;
    private const byte TripleForkRightDown = 31;
    private const byte TripleForkLeftDown = 39;
    private const byte Triangle1WallUp = 34;
    private const byte Triangle1WallRightDown = 44;
    private const byte Triangle1WallDown = 40;
    private const byte Triangle2WallLeft = 43;
    private const byte Triangle2WallDown = 42;
    private const byte Triangle2WallRight = 28;
    private const byte Triangle3RightUp = 3;
    private const byte Triangle3LeftUp = 19;
    private const byte Triangle3LeftDown = 17;

    /// <summary>
    /// The brush offers one index, 10, the same value as FloorSingleCenter.
    /// </summary>
    public override void GetTileIndexesForBrush(List<int> tileIndexes)
    {
        tileIndexes.Add(10);
    }

    public override int GetDefaultTileForBrush()
    {
        return 10;
    }

    public override byte ExplainTile(int layerIndex, int x, int y, MapGrid mapGrid)
    {
        // Only layer 1 is computed; other layers get 255.
        if (layerIndex != 1)
        {
            return 255;
        }
        
        MapGrid mg = mapGrid;
        // A facade wall cell always draws the facade tile and skips the neighbour checks.
        var t0 = mg.GetCell(x, y, true);
        if (mg.IsCell(MapCellType.FacadeWall, x, y))
        {
            return DefaultFacadeWall;
        }
        // t1..t4 are the cells at y+1, y-1, x-1 and x+1; t5..t8 are the diagonals at (x-1,y+1),
        // (x-1,y-1), (x+1,y+1) and (x+1,y-1). Each flag is true only for a Floor cell, so a
        // FacadeWall neighbour reads as not floor.
        bool t1 = mg.IsCell(MapCellType.Floor, x, y + 1);
        bool t2 = mg.IsCell(MapCellType.Floor, x, y - 1);
        bool t3 = mg.IsCell(MapCellType.Floor, x - 1, y);
        bool t4 = mg.IsCell(MapCellType.Floor, x + 1, y);
        bool t5 = mg.IsCell(MapCellType.Floor, x - 1, y + 1);
        bool t6 = mg.IsCell(MapCellType.Floor, x - 1, y - 1);
        bool t7 = mg.IsCell(MapCellType.Floor, x + 1, y + 1);
        bool t8 = mg.IsCell(MapCellType.Floor, x + 1, y - 1);

        // The first matching test wins, so earlier, narrower patterns shadow broader ones later in
        // the chain.
        if (t1 && t2 && !t3 && !t4)
        {
            return LeftRight;
        }
        if (t3 && t4 && !t1 && !t2)
        {
            return UpDown;
        }
        if (t4 && t1 && !t3 && t2 && !t7 && t8)
        {
            return Triangle1WallLeft;
        }
        if (!t4 && t1 && t3 && t2 && !t6 && t5)
        {
            return Triangle1WallRightDown;
        }
        if (t4 && !t1 && t3 && t2 && !t8 && t6)
        {
            return Triangle1WallUp;
        }
        if (t4 && t1 && t3 && !t2 && !t5 && t7)
        {
            return Triangle1WallDown;
        }
        if (t4 && !t1 && t3 && t2 && !t6 && t8)
        {
            return Triangle2WallUp;
        }
        if (t4 && t1 && !t3 && t2 && !t8 && t7)
        {
            return Triangle2WallLeft;
        }
        if (t4 && t1 && t3 && !t2 && !t7 && t5)
        {
            return Triangle2WallDown;
        }
        if (!t4 && t1 && t3 && t2 && !t5 && t6)
        {
            return Triangle2WallRight;
        }
        // In each of these four tests, one orthogonal side is not floor and both diagonals on the
        // opposite side are floor; the opposite orthogonal cell itself is not checked.
        if (!t3 && t1 && t2 && t7 && t8)
        {
            return WallLeft;
        }
        if (!t4 && t1 && t2 && t5 && t6)
        {
            return WallRight;
        }
        if (!t1 && t3 && t4 && t6 && t8)
        {
            return WallUp;
        }
        if (!t2 && t3 && t4 && t5 && t7)
        {
            return WallDown;
        }
        // Example: floor only at x+1 and y-1, with (x+1,y-1) not floor, returns Triangle3RightDown
        // (1) here. If that diagonal is floor too, this test fails and the cell falls through to
        // RightDown (4).
        if (!t1 && t4 && t2 && !t3 && !t8)
        {
            return Triangle3RightDown;
        }
        if (!t1 && t3 && t2 && !t4 && !t6)
        {
            return Triangle3RightUp;
        }
        if (t1 && !t3 && !t2 && t4 && !t7)
        {
            return Triangle3LeftDown;
        }
        if (t1 && t3 && !t2 && !t4 && !t5)
        {
            return Triangle3LeftUp;
        }
        if (t3 && t4 && t2 && !t1)
        {
            return FloorLeftRightDown;
        }
        if (t3 && t4 && t1 && !t2)
        {
            return FloorLeftRightUp;
        }
        if (t1 && t2 && t3 && !t4)
        {
            return FloorUpDownLeft;
        }
        if (t1 && t2 && t4 && !t3 && !t7 && !t8)
        {
            return FloorUpDownRight;
        }
        // With floor on all four orthogonal sides, the next sixteen tests pick the index from the
        // exact set of floor diagonals, one distinct index per combination.
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && !t7 && t8)
        {
            return TripleForkRightDown;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && !t7 && !t8)
        {
            return TripleForkLeftDown;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && t7 && !t8)
        {
            return TripleForkRightUp;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && !t7 && !t8)
        {
            return TripleForkLeftUp;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && t7 && t8)
        {
            return HalfForkLeftDown;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && !t7 && t8)
        {
            return HalfForkRightUp;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && t7 && t8)
        {
            return HalfForkLeftUp;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && t7 && !t8)
        {
            return HalfForkRightDown;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && !t7 && t8)
        {
            return OppositeForkInv;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && t7 && !t8)
        {
            return OppositeFork;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && !t7 && !t8)
        {
            return ForkRight;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && t7 && t8)
        {
            return ForkLeft;
        }
        if (t4 && t1 && t3 && t2 && t5 && !t6 && t7 && !t8)
        {
            return ForkDown;
        }
        if (t4 && t1 && t3 && t2 && !t5 && t6 && !t7 && t8)
        {
            return ForkUp;
        }
        if (t4 && t1 && t3 && t2 && t5 && t6 && t7 && t8)
        {
            return InnerCenter;
        }
        if (t4 && t1 && t3 && t2 && !t5 && !t6 && !t7 && !t8)
        {
            return FloorUpDownLeftRight;
        }
        // No orthogonal floor gives FloorSingleCenter. Otherwise one of the following tests always
        // matches: corner pairs first, then a single side in the order y-1, y+1, x-1, x+1.
        if (!t4 && !t1 && !t3 && !t2)
        {
            return FloorSingleCenter;
        }
        if (t4 && t2)
        {
            return RightDown;
        }
        if (t3 && t2)
        {
            return LeftDown;
        }
        if (t3 && t1)
        {
            return LeftUp;
        }
        if (t4 && t1)
        {
            return RightUp;
        }
        if (t2)
        {
            return FloorDown;
        }
        if (t1)
        {
            return FloorUp;
        }
        if (t3)
        {
            return FloorLeft;
        }
        if (t4)
        {
            return FloorRight;
        }
        byte forceTile = t0.GetTileIndex(1);
        return forceTile != 255 ? forceTile : InnerCenter;
    }
}
}
