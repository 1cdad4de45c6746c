namespace MELLAFEN
{
	// Token: 0x02000555 RID: 1365
	public enum EShuttleInteractionInventoryType
	{
		// Token: 0x04002035 RID: 8245
		ShipCargo,
		// Token: 0x04002036 RID: 8246
		ShuttleCargo
	}
}
