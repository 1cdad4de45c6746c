using System;

namespace MELLAFEN
{
	// Token: 0x020001D2 RID: 466
	[Serializable]
	public struct KeyFramesData
	{
		// Token: 0x04000E66 RID: 3686
		public AnimationType AnimationType;

		// Token: 0x04000E67 RID: 3687
		public int Framerate;

		// Token: 0x04000E68 RID: 3688
		public bool IsLooped;

		// Token: 0x04000E69 RID: 3689
		public int[] Keyframes;
	}
}
