using System.Collections.Generic;

namespace MELLAFEN
{
	// Token: 0x020002A1 RID: 673
	public interface IProjectileViewWithTargets
	{
		// Token: 0x06002794 RID: 10132
		void SetAdditionalTargets(IEnumerable<CellPosition> targets);
	}
}
