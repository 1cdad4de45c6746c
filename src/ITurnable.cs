namespace MELLAFEN
{
	// Token: 0x0200028C RID: 652
	public interface ITurnable
	{
		// Token: 0x1700082D RID: 2093
		// (get) Token: 0x0600276F RID: 10095
		// (set) Token: 0x06002770 RID: 10096
		bool IsProcessing { get; set; }

		// Token: 0x1700082E RID: 2094
		// (get) Token: 0x06002771 RID: 10097
		bool IsAnimationInProgress { get; }

		// Token: 0x06002772 RID: 10098
		void NextTurnStarted();

		// Token: 0x06002773 RID: 10099
		void ProcessActionPoint();
	}
}
