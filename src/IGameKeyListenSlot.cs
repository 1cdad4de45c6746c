namespace MELLAFEN
{
	// Token: 0x02000148 RID: 328
	public interface IGameKeyListenSlot
	{
		// Token: 0x06000FDA RID: 4058
		void OnGameKeySlotClicked(GameKeyListenSlot slot);

		// Token: 0x06000FDB RID: 4059
		void DeleteBind(GameKeyListenSlot slot);
	}
}
