namespace MELLAFEN
{
	// Token: 0x02000108 RID: 264
	public struct InputGenData
	{
		// Token: 0x04000A30 RID: 2608
		public int LiftsCount;

		// Token: 0x04000A31 RID: 2609
		public int SpaceshipsCount;

		// Token: 0x04000A32 RID: 2610
		public int ExitLaddersCount;

		// Token: 0x04000A33 RID: 2611
		public int EntryLaddersCount;
	}
}
