namespace MELLAFEN
{
	// Token: 0x02000569 RID: 1385
	public enum LocationType
	{
		// Token: 0x04002115 RID: 8469
		Static,
		// Token: 0x04002116 RID: 8470
		Randomized
	}
}
