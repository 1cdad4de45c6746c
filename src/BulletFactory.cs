/*
 * Spawns and removes projectile views, lends lightning segments and renderers from two pools, and
 * turns map cells into world positions for bullets. SpawnBullet instantiates a prefab under this
 * object, resolves it through _state, places it, passes on any extra targets and then initializes
 * it with the map tile size. GetWorldPos picks a jittered point inside a target cell; the point
 * depends on whether a creature stands there and whether the cell is floor, a wall or a facade
 * wall. The map renderer, grid and creature lookups are all taken from _state at call time.
 */
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class BulletFactory : SingletonMonoBehaviour<BulletFactory>
    {
        [InjectState] private readonly State _state;

        [SerializeField] private Pool _lightingSegmentsPool;
        [SerializeField] private Pool _lightningRendererPool;

        /// <summary>
        /// Bullets are destroyed outright rather than pooled, so each SpawnBullet call instantiates
        /// a new object.
        /// </summary>
        public void KillBullet(ProjectileView bullet)
        {
            Destroy(bullet.gameObject);
        }

        public ProjectileView SpawnBullet(Vector3 bulletPos, CellPosition shooterPos, ProjectileView bulletPrefab, int entityId, System.Collections.Generic.List<CellPosition> additionalTargets = null)
        {
            if (bulletPrefab == null)
            {
                Debug.LogError("Error: Bullet is null.");
                return null;
            }

            // The bullet is parented to this factory with worldPositionStays false, so the
            // prefab's local transform is kept until the world position is set below.
            var bulletObj = Instantiate(bulletPrefab, transform, false);
            var bullet = bulletObj.GetComponent<ProjectileView>();

            // Resolve is called before SetAdditionalTargets and Initialize touch the bullet; keep
            // that order when adding setup steps.
            _state.Resolve(bullet);
            bulletObj.transform.position = bulletPos;

            // Передаём дополнительные цели, если они есть
            if (additionalTargets != null && bullet is IProjectileViewWithTargets targetablebullet)
                targetablebullet.SetAdditionalTargets(additionalTargets);
            else if (additionalTargets != null)
                Debug.LogWarning("bullet doesn't support additionalTargets");

            bullet.Initialize(_state.Get<MapRenderer>().WorldTileSize, bulletPos, shooterPos, entityId);
            return bullet;
        }

        public Vector3 GetWorldPosCenterPivot(CellPosition cellPosition)
        {
            return _state.Get<MapRenderer>()
                .CoordsToPositionCenterPivot(cellPosition.X, cellPosition.Y);
        }

        public LightingSegment GetLightingSegment()
        {
            var segmentGo = _lightingSegmentsPool.Take();
            return segmentGo.GetComponent<LightingSegment>();
        }

        public void ReturnLightingSegment(LightingSegment segment)
        {
            _lightingSegmentsPool.Put(segment.gameObject, true);
        }

        /// <summary>
        /// Unlike lighting segments, every renderer taken from the pool is passed to _state.Resolve
        /// before it is returned; hand each one back through ReturnLightningRenderer.
        /// </summary>
        public LightningRenderer GetLightningRenderer()
        {
            var lightningRenderer = _lightningRendererPool.Take().GetComponent<LightningRenderer>();
            _state.Resolve(lightningRenderer);
            return lightningRenderer;
        }

        public void ReturnLightningRenderer(LightningRenderer lightningRenderer)
        {
            _lightningRendererPool.Put(lightningRenderer.gameObject, true);
        }

        /// <summary>
        /// Picks where a bullet lands inside cellPosition. Without a creature the point is jittered
        /// by up to ±0.12 on each axis; with one the jitter shrinks to ±0.06 and the centre is
        /// raised by 0.05. Example: centre (2, 3), no creature, floor cell gives x in [1.88, 2.12]
        /// and y in [2.88, 3.12]. Wall and facade cells instead offset the point by 0.12 on one
        /// axis, chosen from the direction CalcDirection returns for prevCell and cellPosition.
        /// </summary>
        public Vector3 GetWorldPos(CellPosition prevCell, CellPosition cellPosition)
        {
            var grid = _state.Get<MapGrid>();
            var cell = grid.GetCell(cellPosition, true);
            Vector2 worldPos = _state.Get<MapRenderer>().CoordsToPositionCenterPivot(cellPosition.X, cellPosition.Y);
            
            bool hasCreature = _state.Get<Creatures>().GetCreature(cellPosition.X, cellPosition.Y) != null;
            var posOffset = hasCreature ? 0.06f : 0.12f;
            var wallOffset = 0.12f;
            if (hasCreature)
                worldPos = worldPos + new Vector2(0f, 0.05f);
            
            if (cell == null)
            {
                // use random pos
                return new Vector3(worldPos.x + Random.Range(-posOffset, posOffset),
                    worldPos.y + Random.Range(-posOffset, posOffset));
            }
            // A missing cell, a floor-surface cell and a cell whose Type is 0 all get the same
            // random point around the centre.
            if (cell.IsFloorSurfaceType || cell.Type == 0)
            {
                // use random pos
                return new Vector3(worldPos.x + Random.Range(-posOffset, posOffset),
                    worldPos.y + Random.Range(-posOffset, posOffset));
            }
            // Diagonal approaches into a plain wall are first turned into one of their two
            // straight directions with a 50/50 draw, so diagonals reach the switch below as Up,
            // Down, Left or Right. Example: RightUp becomes either Right (x = centre − 0.12, y
            // jittered) or Up (x jittered, y = centre − 0.12).
            if (cell.Type == MapCellType.Wall)
            {
                // select cell relative wall
                Direction bulletChosenRelativeWallDirection = prevCell.CalcDirection(cellPosition);
                var pos = Vector3.zero;

                if (bulletChosenRelativeWallDirection == Direction.RightUp)
                {
                    bulletChosenRelativeWallDirection = Random.Range(0, 1f) < 0.5f ? Direction.Right : Direction.Up;
                }

                if (bulletChosenRelativeWallDirection == Direction.LeftUp)
                {
                    bulletChosenRelativeWallDirection = Random.Range(0, 1f) < 0.5f ? Direction.Left : Direction.Up;
                }

                if (bulletChosenRelativeWallDirection == Direction.RightDown)
                {
                    bulletChosenRelativeWallDirection = Random.Range(0, 1f) < 0.5f ? Direction.Right : Direction.Down;
                }

                if (bulletChosenRelativeWallDirection == Direction.LeftDown)
                {
                    bulletChosenRelativeWallDirection = Random.Range(0, 1f) < 0.5f ? Direction.Left : Direction.Down;
                }
                
                switch (bulletChosenRelativeWallDirection)
                {
                    case Direction.Up:
                        pos = new Vector3(worldPos.x + Random.Range(-posOffset, posOffset), worldPos.y - wallOffset);
                        break;
                    case Direction.Down:
                        pos = new Vector3(worldPos.x + Random.Range(-posOffset, posOffset), worldPos.y + wallOffset);
                        break;
                    case Direction.Left:
                        pos = new Vector3(worldPos.x + wallOffset, worldPos.y + Random.Range(-posOffset, posOffset));
                        break;
                    case Direction.Right:
                        pos = new Vector3(worldPos.x - wallOffset, worldPos.y + Random.Range(-posOffset, posOffset));
                        break;
                }
                return pos;
            }
            // Facade walls treat all upward approaches, diagonal or not, as a random point around
            // the centre, while the downward diagonals use fixed corner offsets with no jitter,
            // e.g. LeftDown gives (centre.x − 0.12, centre.y + 0.12).
            if (cell.Type == MapCellType.FacadeWall)
            {
                // select cell relative wall
                Direction bulletChosenRelativeWallDirection = prevCell.CalcDirection(cellPosition);
                var pos = Vector3.zero;

                switch (bulletChosenRelativeWallDirection)
                {
                    case Direction.Up:
                    case Direction.LeftUp:
                    case Direction.RightUp:
                        pos = new Vector3(worldPos.x + Random.Range(-posOffset, posOffset),
                            worldPos.y + Random.Range(-posOffset, posOffset));
                        break;
                    case Direction.Down:
                        pos = new Vector3(worldPos.x + Random.Range(-posOffset, posOffset), worldPos.y + wallOffset);
                        break;
                    case Direction.Left:
                        pos = new Vector3(worldPos.x + wallOffset, worldPos.y + Random.Range(-posOffset, posOffset));
                        break;
                    case Direction.Right:
                        pos = new Vector3(worldPos.x - wallOffset, worldPos.y + Random.Range(-posOffset, posOffset));
                        break;
                    case Direction.LeftDown:
                        pos = new Vector3(worldPos.x - wallOffset, worldPos.y + wallOffset);
                        break;
                    case Direction.RightDown:
                        pos = new Vector3(worldPos.x + wallOffset, worldPos.y + wallOffset);
                        break;
                    default:
                        break;
                }
                return pos;
            }
            
            // Reached only for a cell that exists but is none of floor surface, Type 0, Wall or
            // FacadeWall; the caller then gets Vector3.zero.
            Debug.LogError("Error! Failed calculate world position for bullet.");
            return Vector3.zero;
        }
    }
} 
