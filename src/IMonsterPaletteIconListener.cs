namespace MELLAFEN
{
	// Token: 0x02000268 RID: 616
	public interface IMonsterPaletteIconListener
	{
		// Token: 0x0600253F RID: 9535
		void MonsterSelected(MonsterPaletteIcon icon, string id);
	}
}
