/*
 * Builds ExplosionEntity objects and resolves each one through the injected State. The fullest
 * overload decides whether to show the explosion from the target cell's seen or explored flags and
 * the presence of a prefab. When it shows the explosion, it spawns the prefab and passes its
 * animator and light updater on through the visual parameters. The shorter overloads skip all of
 * this and pass their visual parameters straight through.
 */
using UnityEngine;

namespace MELLAFEN
{
	/// <summary>
	/// Завод по производству эффектов взрывов
	/// </summary>
	[RegisterInState]
	public class ExplosionFactory : SingletonMonoBehaviour<ExplosionFactory>
	{
		public ExplosionEntity CreateExplosion(CellPosition position,
			ExplosionEntity.ExplosionParameters explosionParameters,
			GameObject prefab = null,
			Vector3 prefabWorldPos = new Vector3(),
			float visualDelay = 0,
			SoundBank soundBank = null,
			int clearGibsRadiusInPixels = 0)
		{
			var cell = _state.Get<MapGrid>().GetCell(position, true);
			// The explosion is visual only if the cell is currently seen or has been explored;
			// this overwrites whatever the caller set.
			explosionParameters.VisualExplosion = cell.isSeen || cell.IsExplored;
			var explosionVisualParameters = new ExplosionEntity.ExplosionVisualParameters
			{
				VisualDelay = visualDelay,
				ShakeOnExplosion = true,
				ExpSoundBank = soundBank,
				ClearGibsRadiusInPixels = clearGibsRadiusInPixels
			};
			// Without a prefab there is nothing to instantiate, so this forces the flag off even
			// for a visible cell.
			if (prefab == null)
			{
				explosionParameters.VisualExplosion = false;
			}

			if (explosionParameters.VisualExplosion)
			{
				// The instance is parented under the dungeon game mode's transform, which
				// therefore must exist when this runs.
				var explosionObject = Instantiate(prefab, DungeonGameMode.Instance.transform);
				explosionObject.transform.position = prefabWorldPos;

				explosionVisualParameters.ExpLightUpdater = explosionObject.GetComponentInChildren<ExplosionLightUpdater>(true);

				explosionVisualParameters.ExpAnimator = explosionObject.GetComponent<FrameAnimator>();
				// The animator's renderer starts disabled. This assumes the prefab root has a
				// FrameAnimator, otherwise this line dereferences null.
				explosionVisualParameters.ExpAnimator.Renderer.enabled = false;
			}

			var newEntity = new ExplosionEntity(position, explosionParameters, explosionVisualParameters);

			_state.Resolve(newEntity);

			return newEntity;
		}

		public ExplosionEntity CreateExplosion(CellPosition explosionPos, ExplosionEntity.ExplosionParameters parameters)
		{
			// Uses default visual parameters, with no cell visibility check and no prefab.
			var newEntity = new ExplosionEntity(explosionPos, parameters, new ExplosionEntity.ExplosionVisualParameters());

			_state.Resolve(newEntity);

			return newEntity;
		}

		/// <summary>
		/// Same as above, but with caller-supplied visual settings and an optional user, which is
		/// handed to the entity.
		/// </summary>
		public ExplosionEntity CreateExplosion(CellPosition explosionPos, ExplosionEntity.ExplosionParameters parameters, ExplosionEntity.ExplosionVisualParameters visualParameters, Creature user = null)
		{
			var newEntity = new ExplosionEntity(explosionPos, parameters, visualParameters, user);
			_state.Resolve(newEntity);
			return newEntity;
		}

		[InjectState] private readonly State _state;
	}
}
