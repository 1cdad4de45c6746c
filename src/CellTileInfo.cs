/*
 * Value type holding a map cell's two tile layers, each as a tileset index plus a tile index. It
 * is copied from a MapCell or round-tripped through one space-separated JSON string.
 */
using System;
using SimpleJSON;

namespace MELLAFEN
{
	public struct CellTileInfo
	{
		/// <summary>
		/// Empty sets both tile indices to 255, the largest byte, and leaves both tileset indices
		/// at 0.
		/// </summary>
		public static CellTileInfo Empty()
		{
			return new CellTileInfo
			{
				Tile1TileIndex = 0xFF,
				Tile2TileIndex = 0xFF
			};
		}

		public static CellTileInfo FromCell(MapCell cell)
		{
			return new CellTileInfo
			{
				Tile1TilesetIndex = cell.Tile1TilesetIndex,
				Tile1TileIndex = cell.Tile1TileIndex,
				Tile2TilesetIndex = cell.Tile2TilesetIndex,
				Tile2TileIndex = cell.Tile2TileIndex
			};
		}

		public JSONNode SaveToJSON()
		{
			// Field order is tileset1, tile1, tileset2, tile2; for example tilesets 3 and 5 with
			// tiles 12 and 7 save as "3 12 5 7".
			return new JSONString($"{Tile1TilesetIndex} {Tile1TileIndex} {Tile2TilesetIndex} {Tile2TileIndex}");
		}

		public static CellTileInfo FromJSON(JSONNode node)
		{
			var text = node.Value;
			// FromJSON expects that exact order, and a string with fewer than four parts throws
			// IndexOutOfRangeException.
			var array = text.Split(' ');
			int num = 0;
			return new CellTileInfo
			{
				Tile1TilesetIndex = ParseHelper.ParseShort(array[num++]),
				Tile1TileIndex = ParseHelper.ParseByte(array[num++]),
				Tile2TilesetIndex = ParseHelper.ParseShort(array[num++]),
				Tile2TileIndex = ParseHelper.ParseByte(array[num++])
			};
		}

		public short Tile1TilesetIndex;

		public byte Tile1TileIndex;

		public short Tile2TilesetIndex;

		public byte Tile2TileIndex;
	}
}
