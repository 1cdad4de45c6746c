namespace MELLAFEN
{
	// Token: 0x02000382 RID: 898
	public enum MagnumProjectParameterViewType
	{
		// Token: 0x0400144E RID: 5198
		None,
		// Token: 0x0400144F RID: 5199
		Integer,
		// Token: 0x04001450 RID: 5200
		Percent,
		// Token: 0x04001451 RID: 5201
		Angle,
		// Token: 0x04001452 RID: 5202
		Damage,
		// Token: 0x04001453 RID: 5203
		Float0_00,
		// Token: 0x04001454 RID: 5204
		Float0_0
	}
}
