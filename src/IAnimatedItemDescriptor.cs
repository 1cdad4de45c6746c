using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x020003E4 RID: 996
	public interface IAnimatedItemDescriptor
	{
		// Token: 0x170001A0 RID: 416
		// (get) Token: 0x0600364B RID: 13899
		Sprite[] icons { get; }

		// Token: 0x170001A1 RID: 417
		// (get) Token: 0x0600364C RID: 13900
		Sprite[] shadows { get; }

		// Token: 0x170001A2 RID: 418
		// (get) Token: 0x0600364D RID: 13901
		float FrameRate { get; }
	}
}
