namespace MELLAFEN
{
	// Token: 0x000002A7 RID: 679
	public interface IModContext
	{
		// Token: 0x17000D91 RID: 3473
		// (get) Token: 0x06002377 RID: 9079
		State State { get; }

		// Token: 0x17000D92 RID: 3474
		// (get) Token: 0x06002378 RID: 9080
		string ModContentPath { get; }
	}
}
