namespace MELLAFEN
{
	// Token: 0x020002E9 RID: 745
	public interface IWorldPanelSelectedListener
	{
		// Token: 0x0600375E RID: 14174
		void PresetSelected(WorldPanel panel, bool doubleClicked);
	}
}
