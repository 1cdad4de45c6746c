using UnityEngine.Tilemaps;

namespace MELLAFEN
{
	// Token: 0x020001D3 RID: 467
	public interface ISysTilesDrawer
	{
		// Token: 0x0600146E RID: 5230
		void DrawDebugTile(int x, int y, TileBase tile);

		// Token: 0x0600146F RID: 5231
		void DrawDebugTile(int x, int y, short sysTileId);

		// Token: 0x06001470 RID: 5232
		void RedrawDebugLayer();

		// Token: 0x06001471 RID: 5233
		void ClearDebugLayer();
	}
}
