/*
 * Exposes fixed slots of Tiles as system tiles. Indexes 0–4 are five spawns and 5–9 are five
 * exits, followed by debug red, green and yellow, no-pass and a custom trigger at 10–14. The tile
 * properties index Tiles directly, so Tiles needs at least 15 entries for CustomTriggerTile to
 * resolve.
 */
namespace MELLAFEN
{
	using UnityEngine.Tilemaps;

	public class SysTileset : BaseTileset
	{
		private const short TileIndexSpawn1 = 0;
		private const short TileIndexSpawn2 = 1;
		private const short TileIndexSpawn3 = 2;
		private const short TileIndexSpawn4 = 3;
		private const short TileIndexSpawn5 = 4;
		private const short TileIndexExit1 = 5;
		private const short TileIndexExit2 = 6;
		private const short TileIndexExit3 = 7;
		private const short TileIndexExit4 = 8;
		private const short TileIndexExit5 = 9;
		private const short TileIndexDebugRed = 10;
		private const short TileIndexDebugGreen = 11;
		private const short TileIndexDebugYellow = 12;
		private const short TileIndexNoPass = 13;
		private const short TileIndexCustomTrigger = 14;

		public TileBase NoPassTile => this.Tiles[TileIndexNoPass];

		public TileBase DebugGreenTile => this.Tiles[TileIndexDebugGreen];
		public TileBase DebugRedTile => this.Tiles[TileIndexDebugRed];
		public TileBase DebugYellowTile => this.Tiles[TileIndexDebugYellow];

		public TileBase CustomTriggerTile => this.Tiles[TileIndexCustomTrigger];

		public short GetSpawnTileIndex(int spawnIndex)
		{
			// Spawn numbers 0–4 map to slots 0–4; any other number falls back to slot 0.
			switch (spawnIndex)
			{
				case 0:
					return TileIndexSpawn1;
				case 1:
					return TileIndexSpawn2;
				case 2:
					return TileIndexSpawn3;
				case 3:
					return TileIndexSpawn4;
				case 4:
					return TileIndexSpawn5;
				default:
					return TileIndexSpawn1;
			}
		}

		public short GetExitTileIndex(int exitIndex)
		{
			// Exit numbers 0–4 map to slots 5–9; any other number returns 0.
			switch (exitIndex)
			{
				case 0:
					return TileIndexExit1;
				case 1:
					return TileIndexExit2;
				case 2:
					return TileIndexExit3;
				case 3:
					return TileIndexExit4;
				case 4:
					return TileIndexExit5;
				default:
					return 0;
			}
		}
	}
}
