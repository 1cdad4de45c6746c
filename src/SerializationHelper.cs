using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Binary read/write of the value kinds that presets and generation plans share, plus the copy
    /// and type helpers that saving and records use. Each Deserialize reads exactly what its
    /// Serialize wrote: a list or array as an Int32 count followed by its items.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// True for user structs (CellPosition, Vector2...), false for primitives and enums.
        /// </summary>
        public static bool IsStruct(this Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum;
        }

        public static T MakeDeepCopy<T>(T source)
        {
            return CloneHelper.DeepClone(source);
        }

        /// <summary>
        /// Written as four singles: r, g, b, a.
        /// </summary>
        public static void SerializeColor(BinaryWriter stream, Color color)
        {
            stream.Write(color.r);
            stream.Write(color.g);
            stream.Write(color.b);
            stream.Write(color.a);
        }

        public static Color DeserializeColor(BinaryReader stream)
        {
            var r = stream.ReadSingle();
            var g = stream.ReadSingle();
            var b = stream.ReadSingle();
            var a = stream.ReadSingle();
            return new Color(r, g, b, a);
        }

        public static void SerializeStringList(BinaryWriter stream, List<string> list)
        {
            stream.Write(list.Count);
            foreach (var item in list)
            {
                stream.Write(item);
            }
        }

        /// <summary>
        /// Replaces the contents of the given list.
        /// </summary>
        public static void DeserializeStringList(BinaryReader stream, List<string> list)
        {
            list.Clear();
            var count = stream.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                list.Add(stream.ReadString());
            }
        }

        public static void SerializeTileIdList(BinaryWriter stream, List<TileId> list)
        {
            stream.Write(list.Count);
            foreach (var tileId in list)
            {
                tileId.Serialize(stream);
            }
        }

        /// <summary>
        /// Replaces the contents of the given list.
        /// </summary>
        public static void DeserializeTileIdList(BinaryReader stream, List<TileId> list)
        {
            list.Clear();
            var count = stream.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var tileId = new TileId();
                tileId.Deserialize(stream);
                list.Add(tileId);
            }
        }

        /// <summary>
        /// Each position is two Int32: X, Y. A null array is written as empty.
        /// </summary>
        public static void SerializePosStructArray(BinaryWriter stream, CellPosition[] array)
        {
            var count = array?.Length ?? 0;
            stream.Write(count);
            for (var i = 0; i < count; i++)
            {
                stream.Write(array[i].X);
                stream.Write(array[i].Y);
            }
        }

        public static void DeserializePosStructArray(BinaryReader stream, out CellPosition[] array)
        {
            array = new CellPosition[stream.ReadInt32()];
            for (var i = 0; i < array.Length; i++)
            {
                var x = stream.ReadInt32();
                var y = stream.ReadInt32();
                array[i] = new CellPosition(x, y);
            }
        }
    }
}
