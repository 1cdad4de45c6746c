/*
 * Concrete room type whose Clone builds a new Room carrying the same header, corners, sublevel,
 * door position and out direction as the source.
 */
using System;

namespace MELLAFEN
{
    [Serializable]
    public class Room : CommonRoom
    {

        public override CommonRoom Clone()
        {
            return new Room
            {
                header = header,
                LeftLowerCorner = LeftLowerCorner,
                RightUpperCorner = RightUpperCorner,
                SubLevel = SubLevel,
                DoorPosition = DoorPosition,
                OutDirection = OutDirection,
            };
        }
    }
}
