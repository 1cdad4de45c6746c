namespace MELLAFEN
{
	// Token: 0x02000168 RID: 360
	public struct KnockbackRequest
	{
		// Token: 0x04000D6A RID: 3434
		public int TargetUid;

		// Token: 0x04000D6B RID: 3435
		public CellPosition SourcePosition;

		// Token: 0x04000D6C RID: 3436
		public CellPosition TargetPosition;

		// Token: 0x04000D6D RID: 3437
		public float KnockbackChance;

		// Token: 0x04000D6E RID: 3438
		public bool HasExtraKnockback;

		// Token: 0x04000D6F RID: 3439
		public float Delay;

		// Token: 0x04000D70 RID: 3440
		public bool IsInstant;
	}
}
