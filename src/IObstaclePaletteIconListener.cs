namespace MELLAFEN
{
	// Token: 0x02000264 RID: 612
	public interface IObstaclePaletteIconListener
	{
		// Token: 0x06002535 RID: 9525
		void ObjectSelected(ObstaclePaletteIcon icon, string id);
	}
}
