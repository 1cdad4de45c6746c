namespace MELLAFEN
{
	// Token: 0x0200031A RID: 794
	public enum DungeonCreationResult
	{
		// Token: 0x04001041 RID: 4161
		Success,
		// Token: 0x04001042 RID: 4162
		GeometryFail
	}
}
