/*
 * Holds the level's cell array and a set of fence edges, and gives the path search an edge to each
 * of the eight neighbours: weight 1 for straight steps, about 1.414 for diagonals, tagged with
 * obstacle bits. Cells are read through bounds-checked lookups, walked by breadth-first searches,
 * and cleared of entity flags in bulk. Resize rebuilds the array and moves the fence keys by the
 * same shift as the old cells. Clone, Deserialize and OnManualLoad each call Resize first with
 * every cell new, then fill the cells in the order that Serialize or OnManualSave wrote them.
 * MapCell.FenceCheck sees these fences only after RefreshFenceCheckRef has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// The level's grid of MapCell, MaxWidth by MaxHeight, with (0;0) at the lower left. It is the
    /// path graph of the grid search: a step goes to one of the eight neighbours, and the edge
    /// carries the Fence bit when a fence stands on it (for a diagonal, on any side it brushes) and
    /// the Wall bit when a diagonal cuts the corner of a wall. Saved as its size plus one text
    /// entry per cell; presets use the binary Serialize form.
    /// </summary>
    [RegisterInState]
    public class MapGrid : IPathGraph<MapCell>, IManualSave, IManualLoad, IWrapTypeOnSave
    {
        /// <summary>
        /// Approximates the square root of two, the length of a diagonal step, so the search
        /// charges a diagonal more than a straight step.
        /// </summary>
        private const float DiagonalWeight = 1.41400003f;

        /// <summary>
        /// Indexed [x, y]. It starts as an empty array so that enumeration and bounds checks work
        /// before the first Resize.
        /// </summary>
        private MapCell[,] _cells = new MapCell[0, 0];
        /// <summary>
        /// Each fence sits between two cells and is stored once, under the order FenceKey gives, so
        /// a lookup finds it whichever cell is named first.
        /// </summary>
        private readonly HashSet<(int, int, int, int)> _fences = new HashSet<(int, int, int, int)>();

        public int MaxWidth { get; private set; }
        public int MaxHeight { get; private set; }

        /// <summary>
        /// Returns the live array itself. A later Resize, Clone or load replaces the field, so a
        /// reference held from before no longer matches the grid.
        /// </summary>
        public MapCell[,] GetReference() => _cells;

        /// <summary>
        /// Null off the grid; unless silent, that is logged as a warning.
        /// </summary>
        public MapCell GetCell(int x, int y, bool silent = true)
        {
            if (x >= 0 && y >= 0 && x < MaxWidth && y < MaxHeight)
            {
                return _cells[x, y];
            }

            if (!silent)
            {
                Debug.LogWarning($"Cell ({x};{y}) is outside the {MaxWidth}x{MaxHeight} map.");
            }

            return null;
        }

        public MapCell GetCell(CellPosition position, bool silent = true) => GetCell(position.X, position.Y, silent);

        /// <summary>
        /// Bounds given by the caller, for loops that read the size once.
        /// </summary>
        public MapCell GetCell(int x, int y, int width, int height)
        {
            return x >= 0 && y >= 0 && x < width && y < height ? _cells[x, y] : null;
        }

        public bool IsCell(MapCellType type, int x, int y)
        {
            var cell = GetCell(x, y);
            return cell != null && cell.Type == type;
        }

        public bool IsWall(MapCell cell) => cell != null && cell.IsWallSurfaceType;

        /// <summary>
        /// Off the grid, walls and sight-blocking objects stop a vision ray.
        /// </summary>
        public bool BlocksVision(CellPosition position)
        {
            var cell = GetCell(position);
            return cell == null || cell.isObjBlockSight || cell.IsWallSurfaceType;
        }

        public bool HasTilesetNeighbour(int x, int y, short tilesetId)
        {
            foreach (var neighbour in CellPosition.Neighbors8(new CellPosition(x, y)))
            {
                var cell = GetCell(neighbour);
                if (cell != null && cell.GetTilesetId(1) == tilesetId)
                {
                    return true;
                }
            }

            return false;
        }

        public void GetAdjacentCells(MapCell cell, List<MapCell> result)
        {
            foreach (var neighbour in CellPosition.Neighbors8(cell.Position))
            {
                var adjacent = GetCell(neighbour);
                if (adjacent != null)
                {
                    result.Add(adjacent);
                }
            }
        }

        /// <summary>
        /// Cells reached from start in at most radius steps over the eight neighbours, nearest
        /// first, going only through cells the filter accepts (start included when it passes).
        /// </summary>
        public IEnumerable<MapCell> BreadthFirstSearch(CellPosition start, Func<MapCell, bool> filter, int radius)
        {
            // A start that is off the grid, or that the filter rejects, yields nothing at all.
            var startCell = GetCell(start);
            if (startCell == null || !filter(startCell))
            {
                yield break;
            }

            // steps is both the distance table and the visited set. A cell is marked when it is
            // queued, so no cell is queued twice and each one is yielded once.
            var steps = new Dictionary<MapCell, int> { { startCell, 0 } };
            var queue = new Queue<MapCell>();
            queue.Enqueue(startCell);
            while (queue.Count > 0)
            {
                var cell = queue.Dequeue();
                yield return cell;
                var step = steps[cell];
                // Cells at the radius are still yielded but are not expanded. With radius 0 only
                // the start comes out; with radius 1 the start comes first, then up to eight
                // accepted neighbours.
                if (step >= radius)
                {
                    continue;
                }

                foreach (var neighbour in CellPosition.Neighbors8(cell.Position))
                {
                    var next = GetCell(neighbour);
                    if (next != null && !steps.ContainsKey(next) && filter(next))
                    {
                        steps[next] = step + 1;
                        queue.Enqueue(next);
                    }
                }
            }
        }

        /// <summary>
        /// The 4-connected area of cells of the same type and tileset as the one at start.
        /// </summary>
        public List<CellPosition> GetSameCellsArea(CellPosition start)
        {
            var result = new List<CellPosition>();
            var origin = GetCell(start);
            if (origin == null)
            {
                return result;
            }

            // start is marked visited before the loop so that its neighbours never queue it again.
            var visited = new HashSet<CellPosition> { start };
            var queue = new Queue<CellPosition>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var position = queue.Dequeue();
                result.Add(position);
                foreach (var direction in new[] { Direction.Left, Direction.Right, Direction.Up, Direction.Down })
                {
                    var next = position.ChangePositionByDir(direction);
                    var cell = GetCell(next);
                    // visited.Add comes last, so only matching cells are marked. A cell that fails
                    // the type or tileset test can be checked again from another side, but it is
                    // never added.
                    if (cell != null && cell.Type == origin.Type && cell.GetTilesetId(1) == origin.GetTilesetId(1) && visited.Add(next))
                    {
                        queue.Enqueue(next);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Either order of a and b gives the same key. Removing a fence that is not set does
        /// nothing.
        /// </summary>
        public void SetFence(CellPosition a, CellPosition b, bool value)
        {
            if (value)
            {
                _fences.Add(FenceKey(a.X, a.Y, b.X, b.Y));
            }
            else
            {
                _fences.Remove(FenceKey(a.X, a.Y, b.X, b.Y));
            }
        }

        public bool GetFence(CellPosition a, CellPosition b) => HasFence(a.X, a.Y, b.X, b.Y);

        /// <summary>
        /// Points MapCell.FenceCheck at this grid's fences.
        /// </summary>
        public void RefreshFenceCheckRef()
        {
            // Assigns a static hook, so every MapCell consults the fences of whichever grid called
            // this last.
            MapCell.FenceCheck = HasFence;
        }

        private bool HasFence(int x1, int y1, int x2, int y2) => _fences.Contains(FenceKey(x1, y1, x2, y2));

        private static (int, int, int, int) FenceKey(int x1, int y1, int x2, int y2)
        {
            // Orders the two ends by x, then by y. For example, (3,5)-(2,5) and (2,5)-(3,5) both
            // become (2,5,3,5).
            return x1 < x2 || (x1 == x2 && y1 <= y2) ? (x1, y1, x2, y2) : (x2, y2, x1, y1);
        }

        public bool TryGetEdgeInfo(MapCell from, MapCell to, out EdgeInfo<MapCell> edge)
        {
            // edge is reset first so that it holds default on every false return.
            edge = default;
            if (from == null || to == null)
            {
                return false;
            }

            var dx = to.X - from.X;
            var dy = to.Y - from.Y;
            // Only the eight neighbours have edges. The same cell, or any cell two or more steps
            // away, is refused.
            if (Math.Abs(dx) > 1 || Math.Abs(dy) > 1 || (dx == 0 && dy == 0))
            {
                return false;
            }

            var mask = ObstacleType.None;
            if (dx != 0 && dy != 0)
            {
                // These are the two cells beside a diagonal step: from (2,2) to (3,3) they are
                // (3,2) and (2,3). A wall in either one marks the corner as cut.
                var sideX = GetCell(to.X, from.Y);
                var sideY = GetCell(from.X, to.Y);
                if (IsWall(sideX) || IsWall(sideY))
                {
                    mask |= ObstacleType.Wall;
                }

                // Checks the four fence sides of the 2x2 block that the diagonal crosses. From
                // (2,2) to (3,3) these are (2,2)-(3,2), (3,2)-(3,3), (2,2)-(2,3) and (2,3)-(3,3);
                // any one of them sets Fence.
                if (HasFence(from.X, from.Y, to.X, from.Y) || HasFence(to.X, from.Y, to.X, to.Y) ||
                    HasFence(from.X, from.Y, from.X, to.Y) || HasFence(from.X, to.Y, to.X, to.Y))
                {
                    mask |= ObstacleType.Fence;
                }
            }
            else if (HasFence(from.X, from.Y, to.X, to.Y))
            {
                mask |= ObstacleType.Fence;
            }

            edge = new EdgeInfo<MapCell>
            {
                From = from,
                To = to,
                Weight = dx != 0 && dy != 0 ? DiagonalWeight : 1f,
                PassConditionMask = (int)mask
            };
            return true;
        }

        public void GetAllEdges(MapCell node, List<EdgeInfo<MapCell>> edges)
        {
            // Neighbours off the grid come back null from GetCell, and TryGetEdgeInfo drops them.
            foreach (var neighbour in CellPosition.Neighbors8(node.Position))
            {
                if (TryGetEdgeInfo(node, GetCell(neighbour), out var edge))
                {
                    edges.Add(edge);
                }
            }
        }

        public void GetEdgeInfos(MapCell from, MapCell to, List<EdgeInfo<MapCell>> edges)
        {
            if (TryGetEdgeInfo(from, to, out var edge))
            {
                edges.Add(edge);
            }
        }

        /// <summary>
        /// A step is passable when neither the edge nor the target cell has a bit outside
        /// passConditionMask, the same test as the grid search.
        /// </summary>
        public bool IsPassable(MapCell from, MapCell to, int passConditionMask)
        {
            if (!TryGetEdgeInfo(from, to, out var edge))
            {
                return false;
            }

            // Both the edge's bits and the target cell's bits must be allowed. Example: an edge
            // with Fence into a cell marked Monster passes a mask holding Fence and Monster; drop
            // Monster from the mask and the step is blocked.
            return ((edge.PassConditionMask | (int)to.PassConditionMask) & ~passConditionMask) == 0;
        }

        public bool IsPassable(MapCell from, MapCell to, ObstacleType passConditionMask) => IsPassable(from, to, (int)passConditionMask);

        public void ClearMonsterAndEntitiesFlags() => ClearFlags(ObstacleType.Monster | ObstacleType.Mine | ObstacleType.Player);

        public void ClearPlayerAllyTags() => ClearFlags(ObstacleType.PlayerAlly);

        private void ClearFlags(ObstacleType flags)
        {
            // Every slot holds a cell once Resize has run, so each cell is changed without a null
            // check.
            foreach (var cell in _cells)
            {
                cell.PassConditionMask &= ~flags;
            }
        }

        public void ExploreAll()
        {
            foreach (var cell in _cells)
            {
                cell.IsExplored = true;
            }
        }

        public void MakeMapDark()
        {
            foreach (var cell in _cells)
            {
                cell.isSeen = false;
            }
        }

        /// <summary>
        /// Changes the size. expandDir names the side that grows or shrinks (Left, Down and their
        /// diagonals move the old cells; other directions split the change in half), and the shift
        /// given to the old cells is returned. With forceAllCellsToEmpty every cell is new.
        /// </summary>
        public void Resize(int width, int height, Direction expandDir, out int shiftX, out int shiftY, bool forceAllCellsToEmpty)
        {
            // dw and dh are negative when the grid shrinks. The shrink then takes cells from the
            // chosen side in the same way that growth adds them.
            var dw = width - MaxWidth;
            var dh = height - MaxHeight;
            switch (expandDir)
            {
                case Direction.Left:
                case Direction.LeftUp:
                case Direction.LeftDown:
                    // Growing to the left moves the old cells right by the whole width change: 10
                    // wide to 14 gives shiftX 4, so old (0,y) becomes (4,y).
                    shiftX = dw;
                    break;
                case Direction.Right:
                case Direction.RightUp:
                case Direction.RightDown:
                    shiftX = 0;
                    break;
                default:
                    // Pure Up and Down keep x in place. Any other direction not on the left or
                    // right splits the change as dw / 2, which truncates toward zero: 10 to 15
                    // gives 2.
                    shiftX = expandDir == Direction.Up || expandDir == Direction.Down ? 0 : dw / 2;
                    break;
            }

            switch (expandDir)
            {
                case Direction.Down:
                case Direction.LeftDown:
                case Direction.RightDown:
                    shiftY = dh;
                    break;
                case Direction.Up:
                case Direction.LeftUp:
                case Direction.RightUp:
                    shiftY = 0;
                    break;
                default:
                    // Same rule as for x: pure Left and Right keep y in place, and any other
                    // direction not on the top or bottom side splits dh in half.
                    shiftY = expandDir == Direction.Left || expandDir == Direction.Right ? 0 : dh / 2;
                    break;
            }

            var cells = new MapCell[width, height];
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    var cell = new MapCell();
                    // Each new cell copies the old cell at its own position minus the shift, and
                    // positions outside the old grid stay as fresh cells. _cells and the size are
                    // swapped only after this loop, so GetCell still reads the old grid here.
                    var old = forceAllCellsToEmpty ? null : GetCell(x - shiftX, y - shiftY);
                    if (old != null)
                    {
                        cell.Clone(old);
                    }

                    // Coordinates are set after the copy because Clone brings in the old cell's
                    // data.
                    cell.X = (byte)x;
                    cell.Y = (byte)y;
                    cells[x, y] = cell;
                }
            }

            _cells = cells;
            MaxWidth = width;
            MaxHeight = height;
            // Fences are copied out and added back with the cells' shift, so each fence stays
            // between the same two cells. Moving both ends by the same amount keeps the order
            // FenceKey gave.
            var fences = new List<(int, int, int, int)>(_fences);
            _fences.Clear();
            if (!forceAllCellsToEmpty)
            {
                foreach (var (x1, y1, x2, y2) in fences)
                {
                    _fences.Add((x1 + shiftX, y1 + shiftY, x2 + shiftX, y2 + shiftY));
                }
            }
        }

        public void Release()
        {
            // Leaves the same empty state as a new instance, with no cells, size zero and no
            // fences.
            _cells = new MapCell[0, 0];
            MaxWidth = 0;
            MaxHeight = 0;
            _fences.Clear();
        }

        /// <summary>
        /// Copies size, cells and fences from source into this grid.
        /// </summary>
        public void Clone(MapGrid source)
        {
            // Resize with every cell new only sets the size. The loop then copies each cell and
            // sets its coordinates again, and UnionWith fills the fence set that Resize emptied.
            Resize(source.MaxWidth, source.MaxHeight, Direction.RightUp, out _, out _, true);
            for (var x = 0; x < MaxWidth; x++)
            {
                for (var y = 0; y < MaxHeight; y++)
                {
                    _cells[x, y].Clone(source._cells[x, y]);
                    _cells[x, y].X = (byte)x;
                    _cells[x, y].Y = (byte)y;
                }
            }

            _fences.UnionWith(source._fences);
        }

        public void Serialize(BinaryWriter stream)
        {
            // Writes width and height, then each cell in the array's enumeration order, where y
            // changes fastest within each x. Deserialize reads them back in the same order.
            stream.Write(MaxWidth);
            stream.Write(MaxHeight);
            foreach (var cell in _cells)
            {
                cell.Serialize(stream);
            }
        }

        public void Deserialize(BinaryReader stream)
        {
            var width = stream.ReadInt32();
            var height = stream.ReadInt32();
            // The size read first shapes the array, and each cell then reads its own data in the
            // order Serialize wrote it.
            Resize(width, height, Direction.RightUp, out _, out _, true);
            foreach (var cell in _cells)
            {
                cell.Deserialize(stream);
            }
        }

        public JSONNode OnManualSave()
        {
            // Cells go into one flat array in enumeration order, with y fastest within each x.
            // Width and Height are saved alongside them so that OnManualLoad can rebuild the same
            // shape before reading the cells back.
            var cells = new JSONArray();
            foreach (var cell in _cells)
            {
                cells.Add(cell.OnManualSave());
            }

            return new JSONObject
            {
                ["Width"] = MaxWidth,
                ["Height"] = MaxHeight,
                ["Cells"] = cells
            };
        }

        public void OnManualLoad(JSONNode node)
        {
            Resize(node["Width"].AsInt, node["Height"].AsInt, Direction.RightUp, out _, out _, true);
            var cells = node["Cells"].AsArray;
            var i = 0;
            foreach (var cell in _cells)
            {
                // The counter walks the saved array in the same order that the foreach visits the
                // new cells, so each entry returns to the position it was saved from.
                cell.OnManualLoad(cells[i++]);
            }
        }
    }
}
