using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x0200010B RID: 267
	public struct MeshFrameData
	{
		// Token: 0x04000AE9 RID: 2793
		public Mesh FrameMesh;

		// Token: 0x04000AEA RID: 2794
		public Dictionary<string, BoneTransformData> BonePositions;
	}
}
