using System.Collections.Generic;

namespace MELLAFEN
{
	// Token: 0x0200018D RID: 397
	public interface IPathGraph<TNode> where TNode : IPathNode
	{
		// Token: 0x06000FDC RID: 4060
		void GetAllEdges(TNode node, List<EdgeInfo<TNode>> edges);

		// Token: 0x06000FDD RID: 4061
		bool IsPassable(TNode from, TNode to, int passConditionMask);

		// Token: 0x06002823 RID: 10275
		void GetEdgeInfos(TNode from, TNode to, List<EdgeInfo<TNode>> edges);
	}
}
