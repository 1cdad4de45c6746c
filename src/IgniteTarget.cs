namespace MELLAFEN
{
	// Token: 0x0200019C RID: 412
	public struct IgniteTarget
	{
		// Token: 0x04000DED RID: 3565
		public int TargetUid;

		// Token: 0x04000DEE RID: 3566
		public float IgniteChance;

		// Token: 0x04000DEF RID: 3567
		public bool IsPlayerFire;
	}
}
