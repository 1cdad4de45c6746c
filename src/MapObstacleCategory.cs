namespace MELLAFEN
{
	// Token: 0x0200018C RID: 396
	public enum MapObstacleCategory
	{
		// Token: 0x04000E25 RID: 3621
		Common,
		// Token: 0x04000E26 RID: 3622
		Venus1
	}
}
