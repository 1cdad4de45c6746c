namespace MELLAFEN
{
	// Token: 0x0200016D RID: 365
	public enum HazardType
	{
		// Token: 0x04000D84 RID: 3460
		None,
		// Token: 0x04000D85 RID: 3461
		Fire,
		// Token: 0x04000D86 RID: 3462
		Toxic
	}
}
