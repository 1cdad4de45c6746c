/*
 * Spawns gibs through the gibs controller after each health change, but only while the obstacle is
 * rendering, and only after the given delay. The amount depends on whether health has dropped to
 * zero, whether the destruction stage changed, or neither. Each gib goes from a random occupied
 * cell toward the neighbour lying away from the last attacker. The previous stage is tracked
 * across calls, and pending delayed spawns are stopped when the obstacle is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	public class GibsOnDamageEmmiter : MapObstacleComponent
	{
		protected ObstacleHealth _obstacleHealth;

		[SerializeField]
		private GibsDescriptor[] _smallGibs;

		[SerializeField]
		private GibsDescriptor[] _mediumGibs;

		[SerializeField]
		private GibsDescriptor[] _largeGibs;

		[Inject(false)]
		private readonly GibsController _gibsController;

		private int _prevStage;

		public override bool IsInteractable => false;

		public override void Initialize(MapObstacle mapObstacle)
		{
			base.Initialize(mapObstacle);
			_obstacleHealth = GetComponent<ObstacleHealth>();
			_prevStage = _obstacleHealth.GetCurrentDestructionStage();
		}

		public override void OnMapObstacleDestroyed()
		{
			base.OnMapObstacleDestroyed();
			StopAllCoroutines();
		}

		public override void OnMapObstacleHealthChanged(float delay)
		{
			int currentDestructionStage = _obstacleHealth.GetCurrentDestructionStage();
			bool stageChanged = _prevStage != currentDestructionStage;
			bool healthIsZero = _obstacleHealth.Health <= 0;
			// The stage is recorded even when nothing is rendered, so the next rendered hit
			// compares against the latest stage rather than an old one.
			_prevStage = currentDestructionStage;
			if (_mapObstacle.IsRendering)
			{
				StartCoroutine(RandomizeAfterDelay(delay, stageChanged, healthIsZero));
			}
		}

		private IEnumerator RandomizeAfterDelay(float delay, bool stageChanged, bool healthIsZero)
		{
			yield return new WaitForSeconds(delay);
			if (healthIsZero)
			{
				RandomizeGibs(_smallGibs, min: 2, max: 2);
				RandomizeGibs(_mediumGibs, 1, 1);
				RandomizeGibs(_largeGibs, 1, 1);
			}
			else if (stageChanged)
			{
				RandomizeGibs(_smallGibs, 1, 2);
				RandomizeGibs(_mediumGibs, 0, 1);
				RandomizeGibs(_largeGibs, 0, 1);
			}
			else
			{
				RandomizeGibs(_smallGibs, 0, 1);
				RandomizeGibs(_mediumGibs, 0, 1);
			}
		}

		private void RandomizeGibs(GibsDescriptor[] descs, int min, int max)
		{
			// Integer Random.Range excludes its upper bound, so max + 1 makes max inclusive. For
			// example, min 1 and max 2 spawns either 1 or 2 gibs.
			for (int num = Random.Range(min, max + 1), i = 0; i < num; i++)
			{
				GibsDescriptor record = descs[Random.Range(0, descs.Length)];
				CellPosition cellPosition = _mapObstacle.OccupiedCells[Random.Range(0, _mapObstacle.OccupiedCells.Count)];
				int x = cellPosition.X;
				int y = cellPosition.Y;
				// The target cell is the chosen occupied cell moved one step in the direction
				// CalcDirection gives from the last attacker's position to that cell.
				CellPosition.ChangePositionByDir(_obstacleHealth.LastIncomeDmgAttackerPos.CalcDirection(cellPosition), ref x, ref y);
				_gibsController.SpawnGibs(cellPosition, new CellPosition(x, y), record);
			}
		}
	}
}
