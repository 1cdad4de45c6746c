/*
 * Computes a field of view from an origin cell by shadowcasting, scanning four quadrants outward
 * row by row and reporting visible cells to a listener. All state for a run lives in static fields
 * and one shared row stack, so runs cannot overlap. A blocked cell is still reported, so walls
 * that stop sight are visible. An open cell is reported only if its centre lies inside the current
 * slopes. Every reported cell also has to pass the radius check and, unless direction is ignored,
 * the view-cone check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    internal static class LosCalculator
    {
        /// <summary>
        /// http://www.roguebasin.com/index.php?title=FOV_using_recursive_shadowcasting
        /// http://www.roguebasin.com/index.php?title=C%2B%2B_shadowcasting_implementation
        /// </summary>
        private static MapGrid _mapGrid;
        private static CellPosition _origin;
        private static Vector2 _lookDirection;
        private static float _lookAngle;
        private static bool _ignoreDirection;
        private static float _radius;
        /// <summary>
        /// The square of _radius, compared against squared distance in IsInCircle.
        /// </summary>
        private static float _radiusSqrt;
        private static ILosCalcListener _listener;
        private static ILosBlockListener _blockListener;
        /// <summary>
        /// Row work stack reused by every Scan call and cleared at its start, so it holds no state
        /// between quadrants.
        /// </summary>
        private static readonly Stack<Row> _rowsCache = new Stack<Row>();
        /// <summary>
        /// Example of the cone: a lookAngle of 60 becomes about 1.047 rad, and IsInViewAngle
        /// accepts cells less than 60 degrees to either side of the look direction, a cone 120
        /// degrees wide.
        /// </summary>
        internal static void Calculate(MapGrid mapGrid, CellPosition origin, Vector2 lookDirection, float lookAngle, bool ignoreDirection, int radius, ILosCalcListener listener, ILosBlockListener blockListener = null)
        {
            _mapGrid = mapGrid;
            _origin = origin;
            _lookDirection = -lookDirection; // Probably something with y-flip? Direction is negated without this.
            _lookAngle = lookAngle * Mathf.Deg2Rad;
            _ignoreDirection = ignoreDirection;
            _listener = listener;
            _blockListener = blockListener;
            _radius = radius;
            _radiusSqrt = _radius * _radius;

            // With a cone narrower than 180 degrees, the quadrant that matches the negated
            // direction is not scanned. With lookDirection (0, 1), _lookDirection is (0, -1), so
            // North is skipped. Only exact cardinal vectors match.
            bool allowFarView = lookAngle < 180 && !ignoreDirection;
            
            // The origin is reported first and bypasses the radius and cone checks.
            _listener.ProcessCell(mapGrid.GetCell(origin));
            var maxWidth = mapGrid.MaxWidth;
            var maxHeight = mapGrid.MaxHeight;
            for (var i = 0; i < 4; i++)
            {
                var quadrantType = (Quadrant.Cardinals) i;
                var quadrant = new Quadrant(quadrantType, origin);
                // The first row is at depth 1 with slopes -1 to 1, covering the quadrant's
                // 90-degree wedge.
                var row = new Row(1, -1, 1);
                
                if (allowFarView)
                {
                    switch (quadrantType)
                    {
                        case Quadrant.Cardinals.North when _lookDirection == Vector2.down:
                        case Quadrant.Cardinals.South when _lookDirection == Vector2.up:
                        case Quadrant.Cardinals.West when _lookDirection == Vector2.left:
                        case Quadrant.Cardinals.East when _lookDirection == Vector2.right:
                            continue;
                    }
                }

                Scan(row, quadrant, maxWidth, maxHeight);
            }
        }

        private static void SetCellDarknessLevel(MapCell cell)
        {
            if (cell == null)
                return;

            var deltaX = _origin.X - cell.X;
            var deltaY = _origin.Y - cell.Y;

            if (!_ignoreDirection && !IsInViewAngle(deltaX, deltaY) || !IsInCircle(deltaX, deltaY))
                return;

            _listener.ProcessCell(cell);
        }

        private static void Scan(Row row, Quadrant quadrant, int mapWidth, int mapHeight)
        {
            _rowsCache.Clear();
            _rowsCache.Push(row);
            while (_rowsCache.Count > 0)
            {
                row = _rowsCache.Pop();
                // Rows beyond the radius are dropped, which ends that branch of the scan.
                if (row.Depth > _radius)
                    continue;
                
                int prevTile = Int32.MinValue;
                bool prevIsBlocked = false;

                // Rounds to the columns whose centres fall inside the slopes. At depth 2 with
                // slopes -1 to 1, minCol is floor(-1.5) = -2 and maxCol is ceil(1.5) = 2.
                int minCol = (int) Math.Floor(row.Depth * row.StartSlope + 0.5);
                int maxCol = (int) Math.Ceiling(row.Depth * row.EndSlope - 0.5);

                for (int col = minCol; col <= maxCol; col++)
                {
                    quadrant.Transform(col, row.Depth, out var x, out var y);

                    // Off-map lookups yield null, which counts as blocking.
                    var cell = _mapGrid.GetCell(x, y, mapWidth, mapHeight);
                    var isBlocked = cell == null || cell.isObjBlockSight || cell.Type == MapCellType.Wall || cell.Type == MapCellType.FacadeWall;
                    // When a block listener is given, its answer replaces the built-in wall and
                    // sight checks entirely.
                    isBlocked = _blockListener == null ? isBlocked : _blockListener.IsBlocked(cell);
                    // Wall blocks los then cell is visible
                    if (isBlocked || IsSymmetric(ref row, col))
                        SetCellDarknessLevel(cell);

                    // Transitions are checked only from the second column of a row onward.
                    if (prevTile != Int32.MinValue)
                    {
                        // Going from a blocked to an open cell narrows the row's start slope to
                        // the left edge of the open cell.
                        if (prevIsBlocked && !isBlocked)
                        {
                            row.StartSlope = Slope(col, row.Depth);
                        }

                        // Going from an open to a blocked cell pushes a deeper row that ends at
                        // this edge. Scanning of the current row continues past the blocker.
                        if (!prevIsBlocked & isBlocked)
                        {
                            var next = row.Next();
                            next.EndSlope = Slope(col, row.Depth);
                            _rowsCache.Push(next);
                        }
                    }

                    prevTile = col;
                    prevIsBlocked = isBlocked;
                }
                
                // If the row ended on an open cell, the next row carries on with the current,
                // possibly narrowed, slopes.
                if (prevTile != Int32.MinValue && !prevIsBlocked)
                {
                    _rowsCache.Push(row.Next());
                }
            }
        }

        /// <summary>
        /// Atan2 of the cross and dot products gives the angle between the cell offset and the look
        /// direction. Offsets are measured as origin minus cell, which matches the negated
        /// direction stored in Calculate.
        /// </summary>
        private static bool IsInViewAngle(int deltaX, int deltaY)
        {
            var dot = deltaX * (double)_lookDirection.x + deltaY * (double)_lookDirection.y;
            var angle = Math.Abs(Math.Atan2(deltaY * _lookDirection.x - deltaX * _lookDirection.y, dot));
            return angle < _lookAngle;
        }

        /// <summary>
        /// The comparison is strict. With radius 5, a cell at offset (3, 4) gives 25, which is not
        /// less than 25, so it is excluded.
        /// </summary>
        private static bool IsInCircle(int deltaX, int deltaY)
        {
            return deltaX * deltaX + deltaY * deltaY < _radiusSqrt;
        }

        /// <summary>
        /// Checks that the column's centre lies within the row's slopes at this depth. Open cells
        /// are reported only when this holds.
        /// </summary>
        private static bool IsSymmetric(ref Row row, int column)
        {
            var depth = row.Depth;

            return column >= depth * row.StartSlope && column <= depth * row.EndSlope;
        }

        /// <summary>
        /// Slope of a column's left edge. Column 2 at depth 4 gives 3/8.
        /// </summary>
        private static double Slope(int column, int depth)
        {
            return (2 * column - 1) / (2.0 * depth);
        }

        /// <summary>
        /// Maps (column, depth) pairs of one quadrant to map coordinates around the origin.
        /// </summary>
        private readonly struct Quadrant
        {
            private readonly Cardinals _cardinal;
            private readonly CellPosition _origin;

            public Quadrant(Cardinals cardinal, CellPosition origin)
            {
                _cardinal = cardinal;
                _origin = origin;
            }

            /// <summary>
            /// North goes toward smaller Y and South toward larger Y. East and West use depth on X
            /// and column on Y.
            /// </summary>
            public void Transform(int column, int rowDepth, out int x, out int y)
            {
                switch (_cardinal)
                {
                    case Cardinals.North:
                        x = _origin.X + column;
                        y = _origin.Y - rowDepth;
                        return;
                    case Cardinals.South:
                        x = _origin.X + column;
                        y = _origin.Y + rowDepth;
                        return;
                    case Cardinals.East:
                        x = _origin.X + rowDepth;
                        y = _origin.Y + column;
                        return;
                    case Cardinals.West:
                        x = _origin.X - rowDepth;
                        y = _origin.Y + column;
                        return;
                    default:
                        Debug.LogError("Invalid Quadrant");
                        x = _origin.X;
                        y = _origin.Y;
                        return;
                }
            }

            public enum Cardinals
            {
                North,
                South,
                East,
                West
            }
        }

        /// <summary>
        /// One row of a scan: its distance from the origin and the slope range still open at that
        /// distance.
        /// </summary>
        private struct Row
        {
            public int Depth;
            public double StartSlope, EndSlope;

            public Row(int depth, double startSlope, double endSlope)
            {
                Depth = depth;
                StartSlope = startSlope;
                EndSlope = endSlope;
            }

            /// <summary>
            /// Returns a copy one step deeper with the same slopes, so changes to it do not touch
            /// the current row.
            /// </summary>
            public Row Next()
            {
                return new Row(Depth + 1, StartSlope, EndSlope);
            }
        }
    }
}
