namespace MELLAFEN
{
	// Token: 0x02000341 RID: 833
	public enum ItemSlotForceSize
	{
		// Token: 0x040011D7 RID: 4567
		None,
		// Token: 0x040011D8 RID: 4568
		DoubleSize,
		// Token: 0x040011D9 RID: 4569
		SingleSize
	}
}
