using System;
using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x0200005B RID: 91
	public interface IDescriptorsCollection
	{
		// Token: 0x06000564 RID: 1380
		UnityEngine.Object GetDescriptor(string id);

		// Token: 0x06000565 RID: 1381
		bool TryGetDescriptor(string id, out UnityEngine.Object descriptor);
	}
}
