namespace MELLAFEN
{
	// Token: 0x0200031C RID: 796
	public enum EvacRules
	{
		// Token: 0x04001045 RID: 4165
		CanFlee,
		// Token: 0x04001046 RID: 4166
		ByChip,
		// Token: 0x04001047 RID: 4167
		MissionOnly
	}
}
