/*
 * Moves a projectile sprite in a straight line from its start to the cell its ballistic entity is
 * headed for, and leaves a decal when it lands on a facade wall. Initialize looks up the Ballistic
 * for the entity id and computes the flight target and duration. Update then advances a 0-to-1
 * progress each frame and lerps the sprite along the path. When the ballistic's ricochet count
 * rises, Update calls Initialize again so a new leg starts from the last destination. The bullet
 * is returned to BulletFactory as soon as its Ballistic entity no longer exists.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    public class BallisticProjectileView : ProjectileView
    {
        /// <summary>
        /// Hides the base class's spRenderer; this view shows, hides and rotates its own sprite
        /// through this field.
        /// </summary>
        public new SpriteRenderer spRenderer;

        /// <summary>
        /// Copy of the ballistic from the previous frame, kept so Update can see when
        /// CurrentRicochets goes up.
        /// </summary>
        private Ballistic _lastBallistic;
        private Vector2 _vectorTileSize;
        private float _flyDuration;
        private int _entityId;
        private Vector3 _start;
        private Vector3 _destination;
        private CellPosition _cellDestination;

        /// <summary>
        /// Normalized flight progress: 0 at _start, 1 or more at _destination. Vector3.Lerp clamps,
        /// so values past 1 stay on the destination.
        /// </summary>
        private float _currentProgress;

        public override void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos,
            int entityId)
        {
            base.Initialize(tileSize, bulletStartWorldPos, shooterPos, entityId);
            _vectorTileSize = tileSize;
            _entityId = entityId;
            // Without a ballistic entity there is no path to follow, so the view is returned to
            // the factory straight away.
            if (!_entities.TryGet<Ballistic>(_entityId, out var ballistic))
            {
                Debug.LogError("No ballistic found!");
                SingletonMonoBehaviour<BulletFactory>.Instance.KillBullet(this);
                return;
            }

            // Resetting progress is what makes a ricochet start its new leg at the beginning
            // rather than partway through.
            _currentProgress = 0;

            _start = bulletStartWorldPos;
            _cellDestination = CalculateDestination(ballistic, shooterPos, out var flyDuration, out var destination);
            _flyDuration = flyDuration;
            _destination = destination;
            _lastBallistic = ballistic;
            transform.position = _start;

            var visible = IsVisible();
            // Visibility is set at spawn so the sprite does not flash for one frame before the
            // first Update.
            spRenderer.enabled = visible;

            if (_rotateBulletInShotDir)
                Rotate(_start, _destination);
        }


        protected override void Update()
        {
            // The entity vanishing, for example after a hit, ends the view on the next frame.
            if (!_entities.TryGet<Ballistic>(_entityId, out var ballistic))
            {
                SingletonMonoBehaviour<BulletFactory>.Instance.KillBullet(this);
                return;
            }

            // A ricochet is treated as a fresh shot from the previous destination, aimed using the
            // ballistic's current cell.
            if (ballistic.CurrentRicochets > _lastBallistic.CurrentRicochets)
                Initialize(_vectorTileSize, _destination, ballistic.CurrentPosition, _entityId);

            _lastBallistic = ballistic;
            // Progress grows by deltaTime over the flight duration. With a 0.5 s flight at 60 fps
            // each frame adds about 0.033, so the target is reached after about 30 frames.
            _currentProgress += Time.deltaTime / _flyDuration;
            var pos = Vector3.Lerp(_start, _destination, _currentProgress);
            transform.position = pos;
            var visible = IsVisible();
            spRenderer.enabled = visible;

            // Arrival is checked in 2D with a 0.01 tolerance. The sprite is hidden on arrival, and
            // a decal is baked only if the landing point is visible.
            if (Vector2.Distance(pos, _destination) < 0.01f)
            {
                if (ShouldPutDecals(_cellDestination) && visible && _facadeDecals.Length > 0)
                {
                    // One facade decal is picked at random and baked centred on the hit point,
                    // using half of its rect as the pivot.
                    var decal = _facadeDecals[Random.Range(0, _facadeDecals.Length)];
                    if (_gibsController != null)
                        _gibsController.BakeSprite(decal, pos,
                            new Vector2(decal.rect.width / 2.0f, decal.rect.height / 2.0f),
                            false);
                }

                spRenderer.enabled = false;
            }

            base.Update();
        }

        /// <summary>
        /// Skips the flight and bakes the landing decal at once at _destination. Visibility here
        /// only gates the bake, not the sprite.
        /// </summary>
        public override void FastForward()
        {
            if (ShouldPutDecals(_cellDestination) && _facadeDecals.Length > 0)
            {
                var decal = _facadeDecals[Random.Range(0, _facadeDecals.Length)];
                if (_gibsController != null && IsVisible())
                    _gibsController.BakeSprite(decal, _destination,
                        new Vector2(decal.rect.width / 2.0f, decal.rect.height / 2.0f),
                        false);
            }

            base.FastForward();
        }

        private void Rotate(Vector3 start, Vector3 end)
        {
            // Uses the flight direction as the up vector around the z axis, so the sprite's local
            // up points along the path in the 2D plane.
            spRenderer.transform.rotation = Quaternion.LookRotation(Vector3.forward, end - start);
        }

        /// <summary>
        /// A decal is wanted only when the projectile's PutShotDecalsOnWalls setting is on and the
        /// destination cell exists and is a FacadeWall.
        /// </summary>
        private bool ShouldPutDecals(CellPosition destination)
        {
            var mapCell = _mapGrid.GetCell(destination, true);
            return PutShotDecalsOnWalls &&
                   mapCell != null &&
                   mapCell.Type == MapCellType.FacadeWall;
        }
    }
}
