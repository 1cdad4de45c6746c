namespace MELLAFEN
{
	// Token: 0x020001DC RID: 476
	public struct FloorPass
	{
		// Token: 0x04000E80 RID: 3712
		public CellPosition start;

		// Token: 0x04000E81 RID: 3713
		public CellPosition end;

		// Token: 0x04000E82 RID: 3714
		public CellPosition floorBeforeStart;

		// Token: 0x04000E83 RID: 3715
		public CellPosition floorAfterEnd;

		// Token: 0x04000E84 RID: 3716
		public int length;
	}
}
