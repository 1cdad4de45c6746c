namespace MELLAFEN
{
	// Token: 0x02000167 RID: 359
	public struct KnockbackInProgress
	{
		// Token: 0x04000D69 RID: 3433
		public int TargetUid;
	}
}
