namespace MELLAFEN
{
	// Token: 0x020002E8 RID: 744
	public interface IWorldStructureEditor
	{
		// Token: 0x0600375B RID: 14171
		LocationSlotPanel GetPanel(string locationId);
	}
}
