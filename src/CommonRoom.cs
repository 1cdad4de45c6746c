/*
 * Holds a room's rectangular cell bounds, sublevel, door cell and outward direction, and tests
 * whether a cell falls inside that rectangle; the base Clone returns null unless a subclass
 * overrides it.
 */
using System;

namespace MELLAFEN
{
    [Serializable]
    public abstract class CommonRoom
    {
        public PresetHeader header;
        public CellPosition LeftLowerCorner = new CellPosition(0, 0);
        public CellPosition RightUpperCorner = new CellPosition(0, 0);
        public int SubLevel = 1;
        public CellPosition DoorPosition;
        public Direction OutDirection;

        public virtual CommonRoom Clone()
        {
            return null;
        }

        /// <summary>
        /// Both corners are inclusive, so a room spanning (0,0) to (2,3) contains (2,3) but not
        /// (3,3).
        /// </summary>
        public bool ContainsPos(CellPosition cellPosition)
        {
            return cellPosition.X >= LeftLowerCorner.X &&
                   cellPosition.X <= RightUpperCorner.X &&
                   cellPosition.Y >= LeftLowerCorner.Y &&
                   cellPosition.Y <= RightUpperCorner.Y;
        }
    }
}
