using System;

namespace MELLAFEN
{
	// Token: 0x0200012F RID: 303
	[Serializable]
	public struct FontPresetContextStyle
	{
		// Token: 0x04000C6F RID: 3183
		public TextContext Context;

		// Token: 0x04000C70 RID: 3184
		public bool Bold;

		// Token: 0x04000C71 RID: 3185
		public int FontSize;

		// Token: 0x04000C72 RID: 3186
		public int ExpandedFontSize;
	}
}
