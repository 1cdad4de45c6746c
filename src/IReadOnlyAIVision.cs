using System.Collections.Generic;

namespace MELLAFEN
{
	// Token: 0x020006CF RID: 1743
	public interface IReadOnlyAIVision
	{
		// Token: 0x0600350D RID: 13581
		bool IsVisible(AiTarget aiTarget);

		// Token: 0x0600350E RID: 13582
		bool IsVisible(CellPosition cellPosition);

		// Token: 0x0600350F RID: 13583
		void GetVisibleCells(List<MapCell> cells);

		// Token: 0x06003510 RID: 13584
		void GetVisibleEnemies(List<Creature> creatures);

		// Token: 0x06003511 RID: 13585
		void GetVisibleCorpses(List<CorpseStorage> corpses);

		// Token: 0x06003512 RID: 13586
		void GetVisibleItems(List<ItemOnFloor> items);

		// Token: 0x06003513 RID: 13587
		void GetVisibleObstacles(List<MapObstacle> mapObstacles);

		// Token: 0x06003514 RID: 13588
		void GetVisibleTargets(List<AiTarget> aiTargets);

		// Token: 0x06003515 RID: 13589
		void GetVisibleEntities(List<BaseEntity> entities);
	}
}
