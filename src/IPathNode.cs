namespace MELLAFEN
{
	// Token: 0x0200018E RID: 398
	public interface IPathNode
	{
		// Token: 0x170006B6 RID: 1718
		// (get) Token: 0x06002824 RID: 10276
		int PassConditionMask { get; }

		// Token: 0x170006B7 RID: 1719
		// (get) Token: 0x06002825 RID: 10277
		float Weight { get; }
	}
}
