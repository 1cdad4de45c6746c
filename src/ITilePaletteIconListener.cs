namespace MELLAFEN
{
	// Token: 0x02000254 RID: 596
	public interface ITilePaletteIconListener
	{
		// Token: 0x0600248F RID: 9359
		void TileSelected(TilePaletteIcon icon, int tileIndex, BaseTileset tileset);
	}
}
