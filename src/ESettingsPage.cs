namespace MELLAFEN
{
	// Token: 0x02000142 RID: 322
	public enum ESettingsPage
	{
		// Token: 0x04000CCF RID: 3279
		General,
		// Token: 0x04000CD0 RID: 3280
		Graphics,
		// Token: 0x04000CD1 RID: 3281
		Sound,
		// Token: 0x04000CD2 RID: 3282
		Controls,
		// Token: 0x04000CD3 RID: 3283
		Keybinding,
		// Token: 0x04000CD4 RID: 3284
		Interface
	}
}
