namespace MELLAFEN
{
	// Token: 0x020002FA RID: 762
	public enum EndlessHuntBehave
	{
		// Token: 0x04000F9C RID: 3996
		Ignore,
		// Token: 0x04000F9D RID: 3997
		Hunt
	}
}
