using System;

namespace MELLAFEN
{
	// Token: 0x02000344 RID: 836
	[Flags]
	public enum GripType
	{
		// Token: 0x040011CE RID: 4558
		BareHands = 1,
		// Token: 0x040011CF RID: 4559
		MeleeOneHanded = 2,
		// Token: 0x040011D0 RID: 4560
		MeleeTwoHanded = 4,
		// Token: 0x040011D1 RID: 4561
		Rifle = 8,
		// Token: 0x040011D2 RID: 4562
		Pistol = 16,
		// Token: 0x040011D3 RID: 4563
		Heavy = 32,
		// Token: 0x040011D4 RID: 4564
		BareHandAndShield = 64,
		// Token: 0x040011D5 RID: 4565
		MeleeAndShield = 128,
		// Token: 0x040011D6 RID: 4566
		PistolAndShield = 256
	}
}
