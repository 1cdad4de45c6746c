namespace MELLAFEN
{
	// Token: 0x0200033A RID: 826
	public interface IExaminedTracker
	{
		// Token: 0x170011A9 RID: 4521
		// (get) Token: 0x06002A70 RID: 10864
		// (set) Token: 0x06002A71 RID: 10865
		bool WasExamined { get; set; }

		// Token: 0x170011AA RID: 4522
		// (get) Token: 0x06002A72 RID: 10866
		bool IgnoreExamination { get; }
	}
}
