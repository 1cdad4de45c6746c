using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// One cell of the map grid. X grows to the right and Y grows up, so Direction.Up is Y + 1.
    /// Saved and parsed as "X Y" by ParseHelper.
    /// </summary>
    public struct CellPosition : IEquatable<CellPosition>
    {
        public static readonly CellPosition Zero = new CellPosition(0, 0);

        /// <summary>
        /// The eight real directions, clockwise from Up.
        /// </summary>
        public static readonly Direction[] ClockWiseDirections =
        {
            Direction.Up, Direction.RightUp, Direction.Right, Direction.RightDown,
            Direction.Down, Direction.LeftDown, Direction.Left, Direction.LeftUp
        };

        public int X;
        public int Y;

        public CellPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Straight-line distance rounded to whole cells, so a diagonal neighbour is at 1 and
        /// (2;2) away is at 3.
        /// </summary>
        public static int Distance(CellPosition a, CellPosition b)
        {
            return (int)Math.Round(Math.Sqrt(DistanceSquared(a, b)));
        }

        public static int DistanceSquared(CellPosition a, CellPosition b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        public int Distance(CellPosition other) => Distance(this, other);

        public int DistanceSquared(CellPosition other) => DistanceSquared(this, other);

        /// <summary>
        /// True for the eight neighbours and for the cell itself.
        /// </summary>
        public bool IsAdjacent(CellPosition other)
        {
            return Math.Abs(X - other.X) <= 1 && Math.Abs(Y - other.Y) <= 1;
        }

        /// <summary>
        /// Direction of the step from this cell toward the target; Center when both are the same.
        /// </summary>
        public Direction CalcDirection(CellPosition target) => CalcDirection(target.X, target.Y);

        public Direction CalcDirection(int x, int y)
        {
            var dx = Math.Sign(x - X);
            var dy = Math.Sign(y - Y);
            switch (dx)
            {
                case -1:
                    return dy > 0 ? Direction.LeftUp : dy < 0 ? Direction.LeftDown : Direction.Left;
                case 1:
                    return dy > 0 ? Direction.RightUp : dy < 0 ? Direction.RightDown : Direction.Right;
                default:
                    return dy > 0 ? Direction.Up : dy < 0 ? Direction.Down : Direction.Center;
            }
        }

        public CellPosition ChangePositionByDir(Direction direction)
        {
            var x = X;
            var y = Y;
            ChangePositionByDir(direction, ref x, ref y);
            return new CellPosition(x, y);
        }

        /// <summary>
        /// Moves x and y one step in the direction; Center, None and Undefined leave them as they
        /// are.
        /// </summary>
        public static void ChangePositionByDir(Direction direction, ref int x, ref int y)
        {
            var offset = DirectionToVec2Int(direction);
            x += offset.x;
            y += offset.y;
        }

        public static Vector2Int DirectionToVec2Int(Direction direction)
        {
            switch (direction)
            {
                case Direction.Left: return new Vector2Int(-1, 0);
                case Direction.Right: return new Vector2Int(1, 0);
                case Direction.Up: return new Vector2Int(0, 1);
                case Direction.Down: return new Vector2Int(0, -1);
                case Direction.LeftUp: return new Vector2Int(-1, 1);
                case Direction.LeftDown: return new Vector2Int(-1, -1);
                case Direction.RightUp: return new Vector2Int(1, 1);
                case Direction.RightDown: return new Vector2Int(1, -1);
                default: return new Vector2Int(0, 0);
            }
        }

        /// <summary>
        /// Unit vector of the direction (diagonals normalised); zero for the non-directions.
        /// </summary>
        public static Vector2 DirectionToVec2(Direction direction)
        {
            var offset = DirectionToVec2Int(direction);
            return new Vector2(offset.x, offset.y).normalized;
        }

        public static Direction InvertDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Left: return Direction.Right;
                case Direction.Right: return Direction.Left;
                case Direction.Up: return Direction.Down;
                case Direction.Down: return Direction.Up;
                case Direction.LeftUp: return Direction.RightDown;
                case Direction.RightDown: return Direction.LeftUp;
                case Direction.LeftDown: return Direction.RightUp;
                case Direction.RightUp: return Direction.LeftDown;
                default: return direction;
            }
        }

        public static Direction RandomDirectionWithoutCenter()
        {
            return ClockWiseDirections[UnityEngine.Random.Range(0, ClockWiseDirections.Length)];
        }

        public static IEnumerable<CellPosition> Neighbors8(CellPosition position)
        {
            foreach (var direction in ClockWiseDirections)
            {
                yield return position.ChangePositionByDir(direction);
            }
        }

        /// <summary>
        /// The cell at the given distance from 'from' on the line toward 'target', so the line is
        /// stretched or clipped to that length. A target equal to 'from' gives 'from'.
        /// </summary>
        public static CellPosition GetFarthestPointOnLine(CellPosition from, CellPosition target, int distance)
        {
            double dx = target.X - from.X;
            double dy = target.Y - from.Y;
            var length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
            {
                return from;
            }

            return new CellPosition(from.X + (int)Math.Round(dx / length * distance),
                from.Y + (int)Math.Round(dy / length * distance));
        }

        public Vector2 ToVector2() => new Vector2(X, Y);

        public bool Equals(CellPosition other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is CellPosition other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => $"({X};{Y})";
    }
}
