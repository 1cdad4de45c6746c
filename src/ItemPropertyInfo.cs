using System;
using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x0200010B RID: 267
	[Serializable]
	public struct ItemPropertyInfo
	{
		// Token: 0x04000A38 RID: 2616
		public ItemPropertyType Type;

		// Token: 0x04000A39 RID: 2617
		public Sprite Icon;

		// Token: 0x04000A3A RID: 2618
		public string Tag;
	}
}
