/*
 * Models a straight corridor between two cells as a room. It offers extent tests against its end
 * points and rebuilds its corner box from those ends and the inherited header grid size.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Corridor : CommonRoom
    {
        public Direction Dir;
        public CellPosition Start;
        public CellPosition End;
        public bool Hor;

        public Corridor(Direction dir, CellPosition start, CellPosition end)
        {
            Dir = dir;
            Start = start;
            End = end;
            // Only ends that share a Y count as horizontal. Every other pair, including ends that
            // differ in both axes, takes the vertical branch in RecalculateCorners.
            Hor = Start.Y == End.Y;
            LeftLowerCorner = new CellPosition(Mathf.Min(Start.X, End.X), Mathf.Min(Start.Y, End.Y));
            SubLevel = 0;
        }

        /// <summary>
        /// Returns true only when y is at or above both ends. For example, with Start.Y=3 and
        /// End.Y=7, y=7 passes and y=6 fails.
        /// </summary>
        public bool IsHighestPoint(int y)
        {
            if (y < Start.Y)
                return false;
            else if (y < End.Y)
                return false;
            return true;
        }

        /// <summary>
        /// True when x is at or left of the smaller end X.
        /// </summary>
        public bool IsLeftPoint(int x)
        {
            if (x > Mathf.Min(Start.X, End.X))
                return false;
            return true;
        }

        public void RecalculateCorners()
        {
            if (Hor)
            {
                // RightUpperCorner is computed from LeftLowerCorner before the next line moves it.
                // The height term (MaxHeight + 2) - 2 reduces to MaxHeight.
                RightUpperCorner = new CellPosition(LeftLowerCorner.X + header.MapGrid.MaxWidth - 1, LeftLowerCorner.Y + (header.MapGrid.MaxHeight + 2) - 2);
                LeftLowerCorner = new CellPosition(Mathf.Min(Start.X, End.X) - 1, Mathf.Min(Start.Y, End.Y) - 1);
            }
            else
            {
                LeftLowerCorner = new CellPosition(Mathf.Min(Start.X, End.X) - 1, Mathf.Min(Start.Y, End.Y) - 1);
                RightUpperCorner = new CellPosition(LeftLowerCorner.X + header.MapGrid.MaxWidth + 1, LeftLowerCorner.Y + (header.MapGrid.MaxHeight + 2) + 1);
            }
        }

    }
}
