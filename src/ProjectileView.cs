/*
 * Base view for projectiles: derived views override Initialize, Update and the other virtual
 * hooks, while this class supplies injected map and entity services, shared tuning fields and
 * helpers. Update shows or hides the renderer object by whether the projectile's position is
 * visible. CalculateDestination walks a Ballistic's ray cell by cell to find where it hits a wall,
 * giving the destination cell, its world position and the flight time.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ProjectileView : MonoBehaviour
    {
        /// <summary>
        /// Default number of cells CalculateDestination traces when no range is given.
        /// </summary>
        private const int CALCULATE_RAY_LENGTH = 15;

        [SerializeField] protected GameObject RendererObj;
        [Tooltip("скорость полета пули"), SerializeField]
        protected float _bulletSpeed;
        [Tooltip("оставляют ли атаки кровь"), SerializeField]
        protected bool _makeBloodDecals;
        [Tooltip("оставляют ли выстрелы декали на стенах"), SerializeField]
        protected bool _putShotDecalsOnWalls;
        [Tooltip("оставляют ли выстрелы пули на полу"), SerializeField]
        protected bool _putBulletShellsOnFloor;
        [Tooltip("декали на стенах от попадания"), SerializeField]
        protected Sprite[] _facadeDecals;
        [SerializeField]
        protected bool _rotateBulletInShotDir = true;
        [Tooltip("длительность тряски цели"), SerializeField]
        protected float _shakeDuration = 0.25f;
        [Tooltip("сила тряски цели"), SerializeField]
        protected float _shakeStrength = 0.1f;

        [Inject] protected readonly GibsController _gibsController;
        [Inject] protected readonly MapRenderer _mapRenderer;
        [Inject] protected readonly MapGrid _mapGrid;
        [Inject] protected readonly Entities _entities;

        /// <summary>
        /// Average of the tile's width and height, set by Initialize.
        /// </summary>
        protected float _tileSize;
        public float BulletSpeed => _bulletSpeed;
        public bool MakeBloodDecals => _makeBloodDecals;
        public bool PutShotDecalsOnWalls => _putShotDecalsOnWalls;
        public bool PutBulletShellsOnFloor => _putBulletShellsOnFloor;
        public float ShakeDuration => _shakeDuration;
        public float ShakeStrength => _shakeStrength;

        protected virtual void Update()
        {
            if (RendererObj != null)
            {
                RendererObj.SetActive(IsVisible());
            }
        }

        public virtual void Initialize(Vector2 tileSize, Vector3 bulletStartWorldPos, CellPosition shooterPos, int entityId)
        {
            // Lerp at 0.5 gives the mean: a 1 by 0.5 tile yields 0.75.
            _tileSize = Mathf.Lerp(tileSize.x, tileSize.y, 0.5f);
        }

        public virtual void Configure(float passTileDuration, Vector3 bulletStartWorldPos, Vector3 finalWorldPos)
        {
        }

        public virtual void ProcessTick(CellPosition currentPos)
        {
        }

        /// <summary>
        /// By default, skipping ahead just removes the projectile.
        /// </summary>
        public virtual void FastForward()
        {
            BulletFactory.Instance.KillBullet(this);
        }

        /// <summary>
        /// Asks VisibilitySystem whether the projectile's current position is visible.
        /// </summary>
        protected bool IsVisible()
        {
            return VisibilitySystem.IsVisible(_mapGrid, _mapRenderer, transform.position);
        }

        /// <summary>
        /// Converts a world position to its cell and returns that cell's seen flag.
        /// </summary>
        protected bool IsVisible(Vector3 pos)
        {
            _mapRenderer.ConvertWorldPosToCell(pos, out var cellPos, out _);

            return _mapGrid.GetCell(cellPos, true).isSeen;
        }

        protected CellPosition CalculateDestination(Ballistic ballistic, CellPosition shooterPos, out float flyDuration, out Vector3 destination)
        {
            return CalculateDestination(ballistic, shooterPos, CALCULATE_RAY_LENGTH, out flyDuration, out destination);
        }

        protected CellPosition CalculateDestination(Ballistic ballistic, CellPosition shooterPos, int range, out float flyDuration, out Vector3 destination)
        {
            var ray = ballistic.Ray;
            
            var position = ray.CurrentPosition;

            // Each step advances the ray one cell; the walk stops at the first missing or wall
            // cell, otherwise after range steps.
            for (var step = 1; step <= range; step++)
            {
                VisionRayMath.Step(ref ray);
                position = ray.CurrentPosition;
                var cell = _mapGrid.GetCell(position, true);
                
                if (cell == null || cell.IsWallSurfaceType)
                {
                    // Flight time is half a tile less than the steps taken: with 0.1 seconds per
                    // tile and a wall at step 3, the time is 0.25 seconds.
                    flyDuration = ballistic.PassTileDuration * step - ballistic.PassTileDuration * 0.5f;
                    destination = BulletFactory.Instance.GetWorldPos(shooterPos, position);
                    // The returned cell is the wall or missing cell itself, not the last open cell
                    // before it.
                    return position;
                }
            }

            // If no wall was hit, the last cell in range is the destination; at the default 15
            // cells and 0.1 seconds per tile, the flight lasts 1.45 seconds.
            flyDuration = ballistic.PassTileDuration * range - ballistic.PassTileDuration * 0.5f;
            destination = BulletFactory.Instance.GetWorldPos(shooterPos, position);

            return position;
        }
    }
}
