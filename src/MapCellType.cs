namespace MELLAFEN
{
	// Token: 0x020001D5 RID: 469
	public enum MapCellType : byte
	{
		// Token: 0x04000E71 RID: 3697
		None,
		// Token: 0x04000E72 RID: 3698
		Floor,
		// Token: 0x04000E73 RID: 3699
		Wall,
		// Token: 0x04000E74 RID: 3700
		ClosedDoor,
		// Token: 0x04000E75 RID: 3701
		FacadeWall,
		// Token: 0x04000E76 RID: 3702
		Deep,
		// Token: 0x04000E77 RID: 3703
		OpenedDoor,
		// Token: 0x04000E78 RID: 3704
		LowGround
	}
}
