namespace MELLAFEN
{
	// Token: 0x02000389 RID: 905
	public enum InventoryInteractionType
	{
		// Token: 0x04001436 RID: 5174
		None,
		// Token: 0x04001437 RID: 5175
		MoveItem,
		// Token: 0x04001438 RID: 5176
		Repair,
		// Token: 0x04001439 RID: 5177
		ReloadWeapon,
		// Token: 0x0400143A RID: 5178
		MergeItems,
		// Token: 0x0400143B RID: 5179
		DropOutside,
		// Token: 0x0400143C RID: 5180
		DropInTab,
		// Token: 0x0400143D RID: 5181
		DropInRemovalSlot,
		// Token: 0x0400143E RID: 5182
		ShiftClick,
		// Token: 0x0400143F RID: 5183
		ControlClick
	}
}
