/*
 * Explodes the obstacle once its health reaches exactly zero. It flags the obstacle as exploded
 * and creates an explosion entity at the obstacle's position through the explosion factory. It
 * spawns the explosion prefab only when the obstacle's cell is seen or explored. If a turn
 * controller is present, the entity is inserted to act next.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class ExplosionOnDestroy : MapObstacleComponent
	{
		public GameObject explosionPrefab;

		public Transform explosionSpot;

		public SoundBank explosionSoundBank;

		public float visualDelay;

		public int clearGibsRadiusInPixels;

		public ExplosionEntity.ExplosionParameters Explosion;

		[Save]
		public bool IsExplosed { get; set; }

		[Inject(false)]
		private readonly MapGrid _mapGrid;

		[Inject(false)]
		private readonly TurnController _turnController;

		public override bool IsInteractable => false;

		public override void OnMapObstacleHealthChanged(float delay)
		{
			// Any health other than exactly zero returns without exploding.
			if (_mapObstacle.GetComponent<ObstacleHealth>().Health != 0)
			{
				return;
			}
			MapCell cell = _mapGrid.GetCell(_mapObstacle.Position);
			IsExplosed = true;
			Explosion.VisualExplosion = cell.isSeen || cell.IsExplored;
			ExplosionEntity.ExplosionVisualParameters explosionVisualParameters = new ExplosionEntity.ExplosionVisualParameters
			{
				VisualDelay = visualDelay,
				ShakeOnExplosion = true,
				ExpSoundBank = explosionSoundBank,
				ClearGibsRadiusInPixels = clearGibsRadiusInPixels
			};
			if (Explosion.VisualExplosion)
			{
				// The spawned prefab's animator and light updater are handed to the explosion
				// through the visual parameters, and its renderer starts switched off.
				GameObject obj = Object.Instantiate(explosionPrefab, SingletonMonoBehaviour<DungeonGameMode>.Instance.transform);
				obj.transform.position = explosionSpot.transform.position;
				explosionVisualParameters.ExpLightUpdater = obj.GetComponentInChildren<ExplosionLightUpdater>(includeInactive: true);
				explosionVisualParameters.ExpAnimator = obj.GetComponent<FrameAnimator>();
				explosionVisualParameters.ExpAnimator.Renderer.enabled = false;
			}
			ExplosionEntity explosionEntity = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(_mapObstacle.Position, Explosion, explosionVisualParameters);
			// Without a turn controller, the entity is still created but is not placed into the
			// turn order.
			if (_turnController != null)
			{
				_turnController.InsertNext(explosionEntity);
			}
		}
	}
}
