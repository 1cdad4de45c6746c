/*
 * A thrown grenade lying on the map as a turn-based entity. Initialize copies the flight path,
 * places the entity at the path's last cell and animates the flight, including ricochet bounces.
 * Each action point waits for that animation and then counts down the fuse. Fire or toxic gas on
 * the cell sets the fuse to zero, and a missing or Deep cell removes the grenade without an
 * explosion. At zero, explosion parameters from the grenade's record are scaled by the damage
 * multiplier and an ExplosionEntity is inserted next in the turn order. Saved fields let the
 * grenade be reloaded, and OnAfterLoad rebuilds its view.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN {
    public class GrenadeEntity : BaseEntity {
        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly FireController _fireController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly ToxicController _toxicController;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [Inject(false)]
        private readonly CombatLog _combatLog;

        /// <summary>
        /// Fields marked Save survive reloads; the path, ricochet indexes and coroutine do not, so
        /// OnAfterLoad shows the grenade already landed.
        /// </summary>
        [Save]
        private int _delayToExplosion;

        [Save]
        private bool _isPlayerOwner;

        [Save]
        private float _dmgMult;

        [Save]
        private bool _instant;

        [Save]
        private BasePickupItem _grenadeItem;

        /// <summary>
        /// -1 means no thrower; Explode looks the thrower up by this id, so it may resolve to no
        /// creature.
        /// </summary>
        [Save]
        private int _uniqueUserId = -1;

        private List<CellPosition> _positions;
        private List<int> _ricochetIndexes;

        private GrenadeEntityView _entityView;

        private Coroutine _throwCoroutine;

        public BasePickupItem GrenadeItem {
            get {
                return _grenadeItem;
            }
        }

        /// <summary>
        /// Each instance takes a pooled view from the factory at construction, loaded ones
        /// included; FreeResources returns it.
        /// </summary>
        public GrenadeEntity() {
            _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateGrenadeView();
        }

        /// <summary>
        /// The fuse starts at the record's TurnsToExplode. The path lists are copied, so the caller
        /// may reuse its own.
        /// </summary>
        public void Initialize(Creature owner, BasePickupItem item, List<CellPosition> positions, List<int> ricochetIndexes, float dmgMult = 1f, bool instant = false) {
            _delayToExplosion = item.Record<GrenadeRecord>().TurnsToExplode;
            _positions = new List<CellPosition>(positions);
            _ricochetIndexes = new List<int>(ricochetIndexes);
            _grenadeItem = item;
            _dmgMult = dmgMult;
            _uniqueUserId = owner == null ? -1 : owner.CreatureData.UniqueId;
            _isPlayerOwner = owner is Player;
            // Logical position is the landing cell right away, while the view starts at the first
            // path cell and flies there.
            Position = _positions[_positions.Count - 1];
            _entityView.pos = positions[0];
            var grenadeView = item.View<GrenadeItemDescriptor>();
            _entityView.Refresh(grenadeView.entityFlySprites, grenadeView.entityShadowSprites);
            var pos = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
            _entityView.transform.position = pos;
            _entityView.SetActivationSprites(grenadeView.entityActivationSprites);
            // A mine on the landing cell is triggered as soon as the grenade is placed.
            _mapEntities.Get<MineEntity>(Position.X, Position.Y)?.ForceTrigger();
            _instant = instant;
            // Instant grenades skip the flight and snap the view onto the landing cell.
            if (!instant) {
                _throwCoroutine = _entityView.StartCoroutine(ProcessThrowAnimation());
            } else {
                var targetPosition = _mapRenderer.CoordsToPositionCenterPivot(Position);
                _entityView.SetPosition(targetPosition);
            }
            var cell = _mapGrid.GetCell(Position, true);
            var cell2 = _mapGrid.GetCell(_positions[0], true);
            // Throws by non-player owners are logged when either the landing cell or the start
            // cell is seen.
            if (cell is { isSeen: true } || cell2 is { isSeen: true }) {
                if (!_isPlayerOwner) {
                    CombatLogSystem.AddGrenadeThrowedEntry(_raidMetadata, _combatLog, owner, item.Id);                    
                }
            }
        }

        /// <summary>
        /// Restores the view on the saved position with the activation animation, since the flight
        /// is not saved.
        /// </summary>
        public override void OnAfterLoad() {
            base.OnAfterLoad();
            var grenadeView = _grenadeItem.View<GrenadeItemDescriptor>();
            _entityView.pos = Position;
            _entityView.Refresh(grenadeView.entityFlySprites, grenadeView.entityShadowSprites);
            var pos = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
            _entityView.transform.position = pos;
            _entityView.SetActivationSprites(grenadeView.entityActivationSprites);
            _entityView.PlayActivationAnimation();
        }
        
        /// <summary>
        /// Overrides the remaining fuse turns; 0 makes the next action point explode.
        /// </summary>
        public void SetExplosionDelay(int value) {
            _delayToExplosion = value;
        }

        /// <summary>
        /// Stops any running flight and returns the view to the factory pool only if the factory
        /// still exists. References are then cleared so the entity is not used further.
        /// </summary>
        public override void FreeResources() {
            base.FreeResources();
            if (_throwCoroutine != null && _entityView != null) {
                _entityView.StopCoroutine(_throwCoroutine);
            }
            if (SingletonMonoBehaviour<MapEntityFactory>.Instance && _entityView) {
                SingletonMonoBehaviour<MapEntityFactory>.Instance.ReturnItem(_entityView);
            }
            _entityView = null;
            _grenadeItem = null;
            _throwCoroutine = null;
        }

        public override void ProcessActionPoint() {
            // While the flight animation runs, the turn waits for it to end and then reruns this
            // method.
            if (_throwCoroutine != null && !_instant) {
                _entityView.StartCoroutine(DeferredProcessTurn());
                return;
            }

            var cell = _mapGrid.GetCell(Position, true);
            // Fire or toxic gas on the cell shortens the fuse to zero, but the Deep check below
            // still runs first.
            if (_fireController.HasFire(Position) || _toxicController.HasToxic(Position)) {
                _delayToExplosion = 0;
            }

            if (cell == null || cell.Type == MapCellType.Deep) {
                Kill();
                return;
            }

            // Countdown example: a fuse of 2 ends two turns, decrementing to 1 and then 0, and
            // explodes on the third action point.
            if (_delayToExplosion == 0) {
                Explode();
                Kill();
            } else {
                _delayToExplosion--;
                EndTurn();
            }
        }

        public override void UpdateVisibility() {
            _entityView.UpdateVisibility();
        }

        /// <summary>
        /// Polls once per frame end until ProcessThrowAnimation clears _throwCoroutine.
        /// </summary>
        private IEnumerator DeferredProcessTurn() {
            while (_throwCoroutine != null) {
                yield return new WaitForEndOfFrame();
            }

            ProcessActionPoint();
        }

        /// <summary>
        /// Flies the view in segments that end at each ricochet index or at the last cell. The
        /// duration per cell comes from the explosion's descriptor. All sounds play at the landing
        /// cell's world position.
        /// </summary>
        private IEnumerator ProcessThrowAnimation() {
            var grenadeView = _grenadeItem.View<GrenadeItemDescriptor>();
            var explosionRecord = Data.Explosions.GetRecord(_grenadeItem.Record<GrenadeRecord>().Explosion);
            var explosionView = explosionRecord.ContentDescriptor as ExplosionDescriptor;

            _entityView.PlayThrowAnimation(true);
            Vector3 soundPosition = _mapRenderer.ConvertPosToWorld(Position);
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(soundPosition, grenadeView.throwSound, false, false);
            for (int i = 0; i < _positions.Count; i++) {
                int ricochetIndex = -1;
                // Finds the first ricochet index at or after i; -1 means the current segment runs
                // to the end.
                for (int j = i; j < _positions.Count; j++) {
                    if (_ricochetIndexes.Contains(j)) {
                        ricochetIndex = j;
                        break;
                    }
                }
                CellPosition sourcePosition = _positions[i];
                CellPosition targetPosition = _positions[(ricochetIndex == -1) ? (_positions.Count - 1) : ricochetIndex];
                Vector2 sourcePosition2 = _mapRenderer.CoordsToPositionCenterPivot(sourcePosition);
                Vector2 targetPosition2 = _mapRenderer.CoordsToPositionCenterPivot(targetPosition);
                _entityView.Fly(sourcePosition2, targetPosition2, explosionView.visualReachCellDuration, out var duration);
                yield return new WaitForSeconds(duration);
                if (ricochetIndex == -1) {
                    break;
                }
                soundPosition = _mapRenderer.ConvertPosToWorld(Position);
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(soundPosition, grenadeView.ricochetSound, false, false);
                // The loop then continues from the cell after the ricochet. Example: 6 cells with
                // a ricochet at 2 fly 0 to 2, then 3 to 5, then stop.
                i = ricochetIndex;
            }
            _entityView.PlayThrowAnimation(false);
            _entityView.PlayActivationAnimation();
            soundPosition = _mapRenderer.ConvertPosToWorld(Position);
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(soundPosition, grenadeView.fallSound, false, false);
            // Clearing this signals DeferredProcessTurn that the grenade has landed.
            _throwCoroutine = null;
        }

        private void Explode() {
            var explosionRecord = _grenadeItem.Record<GrenadeRecord>().Explosion;
            var record = Data.Explosions.GetRecord(explosionRecord);
            var descriptor = record.ContentDescriptor as ExplosionDescriptor;

            var visualParameters = new ExplosionEntity.ExplosionVisualParameters {
                VisualDelay = descriptor.visualExplosionDelay,
                ShakeOnExplosion = descriptor.shakeCameraOnExplosion,
                ExpSoundBank = descriptor.explosionSoundBank,
                ClearGibsRadiusInPixels = descriptor.clearGibsRadiusInPixels,
            };

            // A Deep landing cell produces no explosion.
            if (_mapGrid.GetCell(Position, true).Type == MapCellType.Deep) {
                return;
            }

            // The visual prefab is placed at the view's explosion spot plus an offset. Its
            // renderer stays hidden until ExplosionEntity enables it.
            if (record.Parameters.VisualExplosion) {
                var explosion = Object.Instantiate(descriptor.explosion);
                explosion.transform.position = _entityView.ExplosionSpot + descriptor.visualExplosionOffset;
                visualParameters.ExpLightUpdater = explosion.GetComponentInChildren<ExplosionLightUpdater>(true);
                visualParameters.ExpAnimator = explosion.GetComponent<FrameAnimator>();
                visualParameters.ExpAnimator.Renderer.enabled = false;
            }
            var parameters = record.Parameters;
            // Damage is scaled and rounded, for example 40 times 1.5 gives 60. Player ownership
            // marks the blast as player fire for the kill trigger.
            parameters.Damage = Mathf.RoundToInt(parameters.Damage * _dmgMult);
            parameters.IsPlayerFire = _isPlayerOwner;

            var creId = _uniqueUserId;
            var creature = _creatures.GetCreature(creId);

            var explosionEntity = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(
                Position, parameters, visualParameters, creature);
            // The explosion takes the next turn slot rather than resolving inside this grenade's
            // turn.
            _turnController.InsertNext(explosionEntity);
        }
    }
}
