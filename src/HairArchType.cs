using System;
using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x020001F1 RID: 497
	[Serializable]
	public struct HairArchType
	{
		// Token: 0x04000EE0 RID: 3808
		public string HairType;

		// Token: 0x04000EE1 RID: 3809
		public GameObject Prefab;
	}
}
