namespace MELLAFEN
{
	// Token: 0x0200017D RID: 381
	public enum EFireType
	{
		// Token: 0x04000DA5 RID: 3493
		None,
		// Token: 0x04000DA6 RID: 3494
		StrongFire,
		// Token: 0x04000DA7 RID: 3495
		WeakFire
	}
}
