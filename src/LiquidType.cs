namespace MELLAFEN
{
	// Token: 0x020001D4 RID: 468
	public enum LiquidType
	{
		// Token: 0x04000E6B RID: 3691
		Red,
		// Token: 0x04000E6C RID: 3692
		Toxic,
		// Token: 0x04000E6D RID: 3693
		Black,
		// Token: 0x04000E6E RID: 3694
		Ice,
		// Token: 0x04000E6F RID: 3695
		Water
	}
}
