namespace MELLAFEN
{
	// Token: 0x02000683 RID: 1667
	public interface IItemTabTargetWindow
	{
		// Token: 0x060032C6 RID: 12998
		void Hide();

		// Token: 0x060032C7 RID: 12999
		void Refresh(bool show, ItemTab tab);

		// Token: 0x060032C8 RID: 13000
		bool DropItemInTab(BasePickupItem item, ItemTab tab);
	}
}
