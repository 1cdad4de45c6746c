namespace MELLAFEN
{
	// Token: 0x020004BB RID: 1211
	public enum DragReloadMode
	{
		// Token: 0x0400181A RID: 6170
		OnlyCurrentWeapon,
		// Token: 0x0400181B RID: 6171
		AllWeapons
	}
}
