namespace MELLAFEN
{
	// Token: 0x020001CD RID: 461
	public enum Gender
	{
		// Token: 0x04000E55 RID: 3669
		None,
		// Token: 0x04000E56 RID: 3670
		Male,
		// Token: 0x04000E57 RID: 3671
		Female
	}
}
