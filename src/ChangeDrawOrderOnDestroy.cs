/*
 * Moves the obstacle's sprite to sorting order -1 once health is zero or below, and keeps it at 0
 * otherwise. A health change that kills the obstacle triggers a full obstacle refresh, which calls
 * back into RefreshVisual here.
 */
namespace MELLAFEN
{
	public class ChangeDrawOrderOnDestroy : MapObstacleComponent
	{
		public override bool IsInteractable
		{
			get
			{
				return false;
			}
		}

		public override void Initialize(MapObstacle mapObstacle)
		{
			base.Initialize(mapObstacle);

			// Unity's GetComponent is used, so an ObstacleHealth must sit on the same GameObject
			// before the health checks below run.
			_obstacleHealth = GetComponent<ObstacleHealth>();
		}

		public override void OnMapObstacleHealthChanged(float delay)
		{
			if (_obstacleHealth.Health <= 0)
			{
				_mapObstacle.RefreshVisual();
			}
		}

		public override void RefreshVisual()
		{
			if (_obstacleHealth.Health <= 0)
			{
				_mapObstacle.Renderer.sortingOrder = -1;
			}
			else 
			{
				_mapObstacle.Renderer.sortingOrder = 0;
			}
		}

		private ObstacleHealth _obstacleHealth;
	}
}
