using System;

namespace MELLAFEN
{
	// Token: 0x0200038A RID: 906
	public enum ItemStorageSource
	{
		// Token: 0x04001446 RID: 5190
		Floor,
		// Token: 0x04001447 RID: 5191
		Backpack,
		// Token: 0x04001448 RID: 5192
		Vest,
		// Token: 0x04001449 RID: 5193
		WeaponSlot,
		// Token: 0x0400144A RID: 5194
		VestSlot,
		// Token: 0x0400144B RID: 5195
		BackpackSlot,
		// Token: 0x0400144C RID: 5196
		HelmetSlot,
		// Token: 0x0400144D RID: 5197
		ArmorSlot,
		// Token: 0x0400144E RID: 5198
		LeggingsSlot,
		// Token: 0x0400144F RID: 5199
		BootsSlot,
		// Token: 0x04001450 RID: 5200
		Object,
		// Token: 0x04001451 RID: 5201
		ShipCargo,
		// Token: 0x04001452 RID: 5202
		StationCargo,
		// Token: 0x04001453 RID: 5203
		ShuttleCargo
	}
}
