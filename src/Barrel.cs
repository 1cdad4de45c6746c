/*
 * Explodes a map obstacle when its health changes while its Store holds the explosive item. The
 * explosion is created through the explosion factory and queued on the turn controller. The
 * obstacle's visual updates stay locked until the explosion ends.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class Barrel : MapObstacleComponent
	{
		public override bool IsInteractable
		{
			get
			{
				return false;
			}
		}

		[Save]
		public bool IsExplosed { get; set; }

		/// <summary>
		/// The already-exploded flag only blocks a repeat while health is nonzero; at zero health
		/// only the item check decides.
		/// </summary>
		public override void OnMapObstacleHealthChanged(float delay)
		{
			if (_mapObstacle.GetComponent<ObstacleHealth>().Health != 0)
			{
				if (IsExplosed)
				{
					return;
				}
			}
			if (!_mapObstacle.GetComponent<Store>().storage.ContainsItem(explosiveItemId))
			{
				return;
			}
			IsExplosed = true;
			var explosionEntity = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(_mapObstacle.Position, Explosion, explosionPrefab, explosionSpot.transform.position, visualDelay, explosionSoundBank, clearGibsRadiusInPixels);
			// Visuals are locked while the explosion plays; the end callback unlocks and redraws,
			// but only if the obstacle reference is still non-null.
			_mapObstacle.LockVisualUpdate = true;
			explosionEntity.OnExplosionEnd += delegate
			{
				if (_mapObstacle != null)
				{
					_mapObstacle.LockVisualUpdate = false;
					_mapObstacle.RefreshVisual();
				}
			};
			// With no turn controller injected, the explosion is still created but not queued.
			_turnController?.InsertNext(explosionEntity, 1);
		}

		public GameObject explosionPrefab;

		public Transform explosionSpot;

		public SoundBank explosionSoundBank;

		public float visualDelay;

		public int clearGibsRadiusInPixels;

		public ExplosionEntity.ExplosionParameters Explosion;

		public string explosiveItemId = "gas_ammo";

		[Inject(false)]
		private readonly TurnController _turnController;
	}
}
