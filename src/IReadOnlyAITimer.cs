namespace MELLAFEN
{
	// Token: 0x020006CE RID: 1742
	public interface IReadOnlyAITimer
	{
		// Token: 0x170007AC RID: 1964
		// (get) Token: 0x0600350A RID: 13578
		AITimerType TimerType { get; }

		// Token: 0x170007AD RID: 1965
		// (get) Token: 0x0600350B RID: 13579
		int APLeft { get; }

		// Token: 0x170007AE RID: 1966
		// (get) Token: 0x0600350C RID: 13580
		bool IsDone { get; }
	}
}
