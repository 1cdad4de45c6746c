namespace MELLAFEN
{
	// Token: 0x0200032B RID: 811
	public interface IDroppableInfo
	{
		// Token: 0x1700119C RID: 4508
		// (get) Token: 0x06002A24 RID: 10788
		float Weight { get; }

		// Token: 0x1700119D RID: 4509
		// (get) Token: 0x06002A25 RID: 10789
		float Points { get; }
	}
}
