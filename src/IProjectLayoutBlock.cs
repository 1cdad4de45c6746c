namespace MELLAFEN
{
	// Token: 0x0200022F RID: 559
	public interface IProjectLayoutBlock
	{
		// Token: 0x1700075C RID: 1884
		// (get) Token: 0x06002454 RID: 9300
		int PositiveModificationsCount { get; }

		// Token: 0x1700075D RID: 1885
		// (get) Token: 0x06002455 RID: 9301
		int NegativeModificationsCount { get; }
	}
}
