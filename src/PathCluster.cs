/*
 * Describes one rectangular block of map cells bounded by the inclusive corners LeftDown and
 * RightUp. It converts between world cell coordinates and coordinates relative to LeftDown, and
 * tests containment in either space. It also keeps, for each Direction except Undefined, a set of
 * portal ids that the pathfinder walks to find the portals leaving the cluster.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class PathCluster
    {
        public CellPosition Position { get; private set; }

        public CellPosition RightUp { get; private set; }

        public CellPosition LeftDown { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        private Dictionary<Direction, HashSet<long>> _directionsToPortalsId;

        public Dictionary<Direction, HashSet<long>> DirectionsToPortalsId => _directionsToPortalsId;


        public PathCluster(CellPosition position, CellPosition rightUp, CellPosition leftDown)
        {
            Position = position;
            RightUp = rightUp;
            LeftDown = leftDown;

            // Corners are inclusive, hence the +1: LeftDown (10,5) and RightUp (14,9) give Width 5
            // and Height 5.
            Width = rightUp.X - leftDown.X + 1;
            Height = rightUp.Y - leftDown.Y + 1;

            _directionsToPortalsId = new Dictionary<Direction, HashSet<long>>();
            // Every direction other than Undefined gets an empty set up front, so lookups by those
            // keys never miss.
            foreach (Direction direction in Enum.GetValues(typeof(Direction)))
            {
                if (direction == Direction.Undefined)
                    continue;
                _directionsToPortalsId[direction] = new HashSet<long>();
            }
        }

        /// <summary>
        /// Преобразует локальные координаты(не абсолютные) в мировые
        /// </summary>
        /// <param name="cellPosition"></param>
        public CellPosition ToWorld(CellPosition cellPosition)
        {
            return ToWorld(cellPosition.X, cellPosition.Y);
        }

        /// <summary>
        /// Преобразует локальные координаты(не абсолютные) в мировые
        /// </summary>
        public CellPosition ToWorld(int x, int y)
        {
            // Local (0,0) is LeftDown, so with LeftDown (10,5) the local cell (2,3) maps to world
            // (12,8); a local x of Width or more throws instead of mapping outside the cluster.
            if (!ContainsLocal(x, y))
                throw new ArgumentOutOfRangeException($"cluster doesn't contains cell ({x};{y})");

            return new CellPosition(LeftDown.X + x, LeftDown.Y + y);
        }

        /// <summary>
        /// Преобразует мировые координаты в локальные(не абсолютные)
        /// </summary>
        public CellPosition ToLocal(CellPosition cellPosition)
        {
            return ToLocal(cellPosition.X, cellPosition.Y);
        }

        /// <summary>
        /// Преобразует мировые координаты в локальные(не абсолютные)
        /// </summary>
        public CellPosition ToLocal(int x, int y)
        {
            // This is the inverse of ToWorld: world (12,8) with LeftDown (10,5) yields (2,3).
            // Cells outside the inclusive rectangle throw rather than returning negative or
            // oversized offsets.
            if (!ContainsWorld(x, y))
                throw new ArgumentOutOfRangeException($"cluster doesn't contains cell ({x};{y})");

            return new CellPosition(x - LeftDown.X, y - LeftDown.Y);
        }

        public bool ContainsWorld(CellPosition cellPosition)
        {
            return ContainsWorld(cellPosition.X, cellPosition.Y);
        }

        public bool ContainsWorld(int x, int y)
        {
            return x >= LeftDown.X && x <= RightUp.X
                                   && y >= LeftDown.Y && y <= RightUp.Y;
        }

        public bool ContainsLocal(CellPosition cellPosition)
        {
            return ContainsLocal(cellPosition.X, cellPosition.Y);
        }

        public bool ContainsLocal(int x, int y)
        {
            // Valid local coordinates run from 0 to Width-1 and from 0 to Height-1.
            return x < Width && y < Height && x >= 0 && y >= 0;
        }
    }
}
