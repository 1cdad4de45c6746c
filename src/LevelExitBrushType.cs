namespace MELLAFEN
{
	// Token: 0x02000244 RID: 580
	public enum LevelExitBrushType
	{
		// Token: 0x04000F11 RID: 3857
		Exit1,
		// Token: 0x04000F12 RID: 3858
		Exit2,
		// Token: 0x04000F13 RID: 3859
		Exit3,
		// Token: 0x04000F14 RID: 3860
		Exit4,
		// Token: 0x04000F15 RID: 3861
		Exit5
	}
}
