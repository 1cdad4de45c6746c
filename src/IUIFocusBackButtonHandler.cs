namespace MELLAFEN
{
	// Token: 0x020004C2 RID: 1218
	public interface IUIFocusBackButtonHandler
	{
		// Token: 0x06002F1C RID: 12060
		void FocusBackButton();
	}
}
