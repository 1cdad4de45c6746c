namespace MELLAFEN
{
	// Token: 0x02000389 RID: 905
	public enum ItemStacksSize
	{
		// Token: 0x04001441 RID: 5185
		X1,
		// Token: 0x04001442 RID: 5186
		X2,
		// Token: 0x04001443 RID: 5187
		X3,
		// Token: 0x04001444 RID: 5188
		X4
	}
}
