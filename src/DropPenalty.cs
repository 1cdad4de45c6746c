namespace MELLAFEN
{
	// Token: 0x02000344 RID: 836
	public enum DropPenalty
	{
		// Token: 0x040011CB RID: 4555
		None,
		// Token: 0x040011CC RID: 4556
		Bag,
		// Token: 0x040011CD RID: 4557
		FullDrop
	}
}
