/*
 * Renders a flamethrower shot as a stream of pooled flame drops that fly from the projectile's
 * position toward target points. Initialize builds the list of world-space target points. The
 * points come from targets handed in earlier through SetAdditionalTargets or, without them, from
 * the cell where the shot's Ballistic ray stops within five cells. Each frame, Update emits a drop
 * at a fixed interval until the emit cutoff, tweens it toward a random point between two targets,
 * and removes the projectile once its lifetime ends. SetAdditionalTargets has to be called before
 * Initialize for its targets to be read.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace MELLAFEN
{
    public class FlamethrowerProjectileView : ProjectileView, IProjectileViewWithTargets
    {
        /// <summary>
        /// Source of flame drop objects; every drop taken from it is positioned, animated and
        /// tracked in _flameDrops.
        /// </summary>
        [SerializeField] private Pool _flameDropsPool;

        [SerializeField] private float _bulletLifetime;
        [SerializeField] private float _emitUntlTime;
        [SerializeField] private float _emitFireInterval;
        [SerializeField] private float _flameDropSpeed;

        /// <summary>
        /// _time counts seconds since Initialize and drives both the lifetime and the emit cutoff;
        /// _flameTime counts toward the next emission and is reset to zero each time a drop is
        /// emitted.
        /// </summary>
        private float _time;
        private float _flameTime;

        private List<Vector3> _positions;
        private List<SpriteRenderer> _flameDrops;
        private List<CellPosition> _additionalTargets;

        /// <summary>
        /// Copies the sequence, so later changes to the caller's collection do not affect the
        /// targets Initialize reads.
        /// </summary>
        public void SetAdditionalTargets(IEnumerable<CellPosition> positions)
        {
            _additionalTargets = new List<CellPosition>(positions);
        }

        public override void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos, int entityId)
        {
            base.Initialize(tileSize, bulletStartWorldPos, shooterPos, entityId);
            _time = 0;

            transform.position = bulletStartWorldPos;

            _flameDrops = new List<SpriteRenderer>();
            _positions = new List<Vector3>();

            if (_additionalTargets != null)
            {
                foreach (var targetPos in _additionalTargets)
                {
                    // Only targets more than one cell from the shooter become flame destinations
                    // here; adjacent or same-cell targets are left out.
                    if (CellPosition.Distance(shooterPos, targetPos) > 1)
                    {
                        var position = BulletFactory.Instance.GetWorldPosCenterPivot(targetPos);
                        _positions.Add(position);
                    }
                }

                //если все цели максимально близко
                if (_positions.Count == 0 && _additionalTargets.Count > 0)
                {
                    // When every target was within one cell, only the first target is used, so the
                    // stream still has a point to fly to.
                    var position = BulletFactory.Instance.GetWorldPosCenterPivot(_additionalTargets[0]);
                    _positions.Add(position);
                    return;
                }
            }
            else
            {
                // Without explicit targets, the flame aims along the shot's ray and stops at the
                // first wall or after five cells. If no Ballistic exists for entityId, _positions
                // stays empty and Update never emits drops.
                if (_entities.TryGet(entityId, out Ballistic ballistic))
                {
                    const int range = 5;
                    var destinationCell = CalculateDestination(ballistic, shooterPos, range, out var passTileDuration, out var destination);
                    var position = BulletFactory.Instance.GetWorldPosCenterPivot(destinationCell);
                    _positions.Add(position);
                }
            }
        }

        protected override void Update()
        {
            _time += Time.deltaTime;
            _flameTime += Time.deltaTime;

            if (_time >= _bulletLifetime)
            {
                BulletFactory.Instance.KillBullet(this);
                return;
            }

            // Emits at most one drop per frame once the interval has passed, only while _time has
            // not gone past the emit cutoff, and never when there are no target points.
            if (_flameTime >= _emitFireInterval && _time <= _emitUntlTime && _positions.Count > 0)
            {
                _flameTime = 0;
                var drop = _flameDropsPool.Take();
                drop.gameObject.SetActive(true);
                drop.transform.position = transform.position;
                var frameAnimator = drop.GetComponent<FrameAnimator>();
                // Random.Range with integer bounds excludes the upper bound, so each drop animates
                // at 12 to 15 frames per second.
                frameAnimator.SetFramerate(Random.Range(12, 16));
                var spriteRenderer = frameAnimator.Renderer;
                spriteRenderer.enabled = IsVisible();
                _flameDrops.Add(spriteRenderer);
                // Picking two targets and a random blend between them spreads drops along the
                // lines joining the targets; with a single target, both picks are the same point.
                var pos1 = _positions[Random.Range(0, _positions.Count)];
                var pos2 = _positions[Random.Range(0, _positions.Count)];
                var pos = Vector3.Lerp(pos1, pos2, Random.Range(0f, 1f));
                // Dividing the distance by _flameDropSpeed keeps drop speed constant: a drop 3
                // units from its point at speed 6 takes 0.5 seconds.
                var distance = Vector3.Distance(transform.position, pos);
                drop.transform.DOMove(pos, distance / _flameDropSpeed);
            }

            base.Update();
            // Each drop is shown or hidden by whether its own cell is seen, not by the
            // projectile's position.
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            if (_flameDrops == null)
            {
                return;
            }

            foreach (var spriteRenderer in _flameDrops)
            {
                // Drops destroyed elsewhere compare equal to null and are skipped.
                if (spriteRenderer != null)
                {
                    spriteRenderer.enabled = IsVisible(spriteRenderer.transform.position);
                }
            }
        }
    }
}
