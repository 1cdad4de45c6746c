namespace MELLAFEN
{
	// Token: 0x020001D0 RID: 464
	public enum GameLoopExecuteOrder
	{
		// Token: 0x04000E60 RID: 3680
		None,
		// Token: 0x04000E61 RID: 3681
		Before,
		// Token: 0x04000E62 RID: 3682
		After,
		// Token: 0x04000E63 RID: 3683
		Last
	}
}
