namespace MELLAFEN
{
	// Token: 0x0200038C RID: 908
	public enum ItemStorageWorkMode
	{
		// Token: 0x04001464 RID: 5220
		Normal,
		// Token: 0x04001465 RID: 5221
		Only1Size,
		// Token: 0x04001466 RID: 5222
		Only2Size,
		// Token: 0x04001467 RID: 5223
		OnlyVestItems,
		// Token: 0x04001468 RID: 5224
		OneItem
	}
}
