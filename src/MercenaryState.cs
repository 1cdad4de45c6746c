namespace MELLAFEN
{
	// Token: 0x0200038D RID: 909
	public enum MercenaryState
	{
		// Token: 0x0400146A RID: 5226
		None,
		// Token: 0x0400146B RID: 5227
		Cloning,
		// Token: 0x0400146C RID: 5228
		Healing,
		// Token: 0x0400146D RID: 5229
		Training,
		// Token: 0x0400146E RID: 5230
		InRaid
	}
}
