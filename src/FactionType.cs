namespace MELLAFEN
{
	// Token: 0x02000569 RID: 1385
	public enum FactionType
	{
		// Token: 0x0400210B RID: 8459
		None = -1,
		// Token: 0x0400210C RID: 8460
		Corp,
		// Token: 0x0400210D RID: 8461
		Tezctlan,
		// Token: 0x0400210E RID: 8462
		CivilRes,
		// Token: 0x0400210F RID: 8463
		Xiomara,
		// Token: 0x04002110 RID: 8464
		Pirates,
		// Token: 0x04002111 RID: 8465
		Shedu
	}
}
