/*
 * Sets a fence in the map grid between the obstacle's cell and one neighbour while the obstacle
 * exists, and clears it when the obstacle is destroyed. An Offset.X of zero picks the neighbour at
 * X-1 and the vertical sprite. Any other Offset.X picks the neighbour at Y-1 and the horizontal
 * sprite.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class FenceObstacle : MapObstacleComponent
	{
		public Sprite horSprite;

		public Sprite vertSprite;

		[Inject(false)]
		private readonly MapGrid _mapGrid;

		public override bool IsInteractable => false;

		public override void Initialize(MapObstacle mapObstacle)
		{
			base.Initialize(mapObstacle);
			SetFence(val: true);
		}

		public override void OnMapObstacleDestroyed()
		{
			base.OnMapObstacleDestroyed();
			SetFence(val: false);
		}

		public override void RefreshVisual()
		{
			base.RefreshVisual();
			// The renderer offset, Renderer.sprite and DefaultSprite all follow the same Offset.X
			// test. For example, Offset.X 0 gives the local position (0, -0.13) and vertSprite.
			_mapObstacle.Renderer.transform.localPosition = new Vector3((_mapObstacle.Offset.X == 0) ? 0f : 0.01f, (_mapObstacle.Offset.X == 0) ? (-0.13f) : (-0.05f), 0f);
			bool flag = _mapObstacle.Offset.X == 0;
			_mapObstacle.Renderer.sprite = (flag ? vertSprite : horSprite);
			_mapObstacle.DefaultSprite = (flag ? vertSprite : horSprite);
		}

		private void SetFence(bool val)
		{
			CellPosition wallPos1 = _mapObstacle.Position;
			CellPosition wallPos2 = _mapObstacle.Position;
			if (_mapObstacle.Offset.X == 0)
			{
				wallPos1 = new CellPosition(_mapObstacle.Position.X - 1, _mapObstacle.Position.Y);
			}
			else
			{
				wallPos1 = new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y - 1);
			}
			// Nothing is set or cleared if GetCell returns null for either cell, such as a
			// neighbour past the grid edge.
			if (_mapGrid.GetCell(wallPos1) != null && _mapGrid.GetCell(wallPos2) != null)
			{
				_mapGrid.SetFence(wallPos1, wallPos2, val);
			}
		}
	}
}
