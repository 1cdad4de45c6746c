namespace MELLAFEN
{
	// Token: 0x02000169 RID: 361
	public struct ExplosionRequest
	{
		// Token: 0x04000D76 RID: 3446
		public int ExplosionTypeId;

		// Token: 0x04000D77 RID: 3447
		public CellPosition Position;

		// Token: 0x04000D78 RID: 3448
		public int Radius;

		// Token: 0x04000D79 RID: 3449
		public int Damage;

		// Token: 0x04000D7A RID: 3450
		public int OwnerUid;
	}
}
