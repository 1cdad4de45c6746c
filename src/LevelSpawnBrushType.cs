namespace MELLAFEN
{
	// Token: 0x02000243 RID: 579
	public enum LevelSpawnBrushType
	{
		// Token: 0x04000F09 RID: 3849
		Spawn1,
		// Token: 0x04000F0A RID: 3850
		Spawn2,
		// Token: 0x04000F0B RID: 3851
		Spawn3,
		// Token: 0x04000F0C RID: 3852
		Spawn4,
		// Token: 0x04000F0D RID: 3853
		Spawn5
	}
}
