namespace MELLAFEN
{
	// Token: 0x02000166 RID: 358
	public struct Flammable
	{
		// Token: 0x04000D65 RID: 3429
		public float TileBurningChance;

		// Token: 0x04000D66 RID: 3430
		public int StartSpreadDistance;

		// Token: 0x04000D67 RID: 3431
		public CellPosition? LastSpreadPosition;

		// Token: 0x04000D68 RID: 3432
		public float VisualDelay;
	}
}
