namespace MELLAFEN
{
	// Token: 0x02000107 RID: 263
	public struct GeneratedItemData
	{
		// Token: 0x04000A2E RID: 2606
		public string ItemId;

		// Token: 0x04000A2F RID: 2607
		public float Points;
	}
}
