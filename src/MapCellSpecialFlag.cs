namespace MELLAFEN
{
	// Token: 0x02000108 RID: 264
	public enum MapCellSpecialFlag : byte
	{
		// Token: 0x04000AA7 RID: 2727
		None,
		// Token: 0x04000AA8 RID: 2728
		ClosedDoor,
		// Token: 0x04000AA9 RID: 2729
		OpenedDoor,
		// Token: 0x04000AAA RID: 2730
		BlockedDoor,
		// Token: 0x04000AAB RID: 2731
		ShatteredDoor,
		// Token: 0x04000AAC RID: 2732
		DoorRemains,
		// Token: 0x04000AAD RID: 2733
		StairsUp,
		// Token: 0x04000AAE RID: 2734
		StairsDown,
		// Token: 0x04000AAF RID: 2735
		StairsLeft,
		// Token: 0x04000AB0 RID: 2736
		StairsRight
	}
}
