using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x0200011B RID: 283
	public interface ICuller
	{
		// Token: 0x0600101A RID: 4122
		bool IsVisible(Camera camera, float left, float right, float bottom, float top);

		// Token: 0x0600101B RID: 4123
		void SetVisible(bool val);
	}
}
