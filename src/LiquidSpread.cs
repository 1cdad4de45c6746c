namespace MELLAFEN
{
	// Token: 0x02000169 RID: 361
	public struct LiquidSpread
	{
		// Token: 0x04000D71 RID: 3441
		public float TileLiquidChance;

		// Token: 0x04000D72 RID: 3442
		public int StartSpreadDistance;

		// Token: 0x04000D73 RID: 3443
		public CellPosition? LastSpreadPosition;

		// Token: 0x04000D74 RID: 3444
		public LiquidType LiquidType;

		// Token: 0x04000D75 RID: 3445
		public byte LiquidLevel;

		// Token: 0x04000D76 RID: 3446
		public float VisualDelay;
	}
}
