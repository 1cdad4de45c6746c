namespace MELLAFEN
{
	// Token: 0x0200022E RID: 558
	public interface IPresetSelectedListener
	{
		// Token: 0x06002453 RID: 9299
		void PresetSelected(PresetIcon presetIcon, bool doubleClicked);
	}
}
