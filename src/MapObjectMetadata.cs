/*
 * Holds one placed map object, with its unique id, name, cell position and offset, and writes or
 * reads it in a compact binary form; Clone copies the same fields.
 */
using System.IO;

namespace MELLAFEN
{
    public class MapObjectMetadata : IWrapTypeOnSave
    {
        [Save] public int UniqueId;

        [Save] public string ObstacleName;

        [Save] public CellPosition Pos;

        [Save] public CellPosition Offset;

        /// <summary>
        /// Writes the Int32 id, the name string, then Pos and Offset as four Int16 values.
        /// Coordinates outside -32768..32767 do not round-trip, and Deserialize must read in this
        /// order.
        /// </summary>
        public virtual void Serialize(BinaryWriter stream)
        {
            stream.Write(UniqueId);
            stream.Write(ObstacleName);
            stream.Write((short) Pos.X);
            stream.Write((short) Pos.Y);
            stream.Write((short) Offset.X);
            stream.Write((short) Offset.Y);
        }

        public virtual void Deserialize(BinaryReader stream)
        {
            UniqueId = stream.ReadInt32();
            ObstacleName = stream.ReadString();
            Pos = new CellPosition(stream.ReadInt16(), stream.ReadInt16());
            Offset = new CellPosition(stream.ReadInt16(), stream.ReadInt16());
        }

        /// <summary>
        /// Copies every field from the argument into this instance.
        /// </summary>
        public void Clone(MapObjectMetadata source)
        {
            UniqueId = source.UniqueId;
            ObstacleName = source.ObstacleName;
            Pos = source.Pos;
            Offset = source.Offset;
        }
    }
}
