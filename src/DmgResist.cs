using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x020001B5 RID: 437
	public struct DmgResist
	{
		// Token: 0x04000E4C RID: 3660
		[Save]
		public string damage;

		// Token: 0x04000E4D RID: 3661
		[Save]
		public float resistPercent;
	}
}
