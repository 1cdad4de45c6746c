namespace MELLAFEN
{
	// Token: 0x020001CF RID: 463
	public enum GameLoopGroup
	{
		// Token: 0x04000E5C RID: 3676
		None,
		// Token: 0x04000E5D RID: 3677
		Dungeon,
		// Token: 0x04000E5E RID: 3678
		Space,
		// Token: 0x04000E5F RID: 3679
		MainMenu
	}
}
