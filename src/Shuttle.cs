/*
 * Drives the landed shuttle obstacle. Initialize chooses which renderer is shown, points the map
 * obstacle's renderer and outline at it and records its sprite as the default. The alternate
 * renderer is used only when a story trigger has passed and that renderer is assigned.
 * DoInteraction plays an empty-attack UI sound and stops during one specific story mission, and
 * otherwise opens the shuttle window for this obstacle. GetSpawnPosition searches straight down in
 * Y from the shuttle's cell for a usable cell.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Shuttle : MapObstacleComponent, IFreeInteractionObstacleTag
    {
        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly Missions _missions;

        [Inject(false)]
        private readonly StoryTriggers _storyTriggers;

        [SerializeField]
        private SpriteRenderer _defaultRenderer;

        [SerializeField] 
        private SpriteRenderer _pirateRenderer;

        public EShuttleInteractionInventoryType InteractionInventoryType;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);

            // Both conditions must hold; otherwise the default renderer is used and the alternate,
            // if present, is hidden.
            if (_storyTriggers.IsPassed("IronBroom_shuttle_stolen") && _pirateRenderer != null)
            {
                _mapObstacle.spRenderer = _pirateRenderer;
                _mapObstacle.spriteOutline = _pirateRenderer.GetComponent<SpriteOutline>();

                _defaultRenderer.gameObject.SetActive(false);
                _pirateRenderer.gameObject.SetActive(true);
            }
            else
            {
                _mapObstacle.spRenderer = _defaultRenderer;
                _mapObstacle.spriteOutline = _defaultRenderer.GetComponent<SpriteOutline>();
                _defaultRenderer.gameObject.SetActive(true);

                if (_pirateRenderer != null)
                {
                    _pirateRenderer.gameObject.SetActive(false);
                }
            }

            // Taken after the renderer is chosen, so the default sprite matches the visible look.
            _mapObstacle.DefaultSprite = _mapObstacle.spRenderer.sprite;
        }

        public override void DoInteraction()
        {
            Mission mission = _missions.Get(_raidMetadata);
            // A null mission falls through to the normal shuttle window.
            if (mission != null && mission.IsStoryMission && mission.StoryId == "FromSparkToFlame")
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack, false);
                return;
            }

            UI
                .Chain<ShuttleWindow>()
                .Invoke(v => v.Configure(_mapObstacle))
                .Show()
                .SetBackOnBackgroundClick();
        }

        public CellPosition GetSpawnPosition()
        {
            var x = _mapObstacle.Position.X;

            // Checks Y, Y-1 and so on down to Y-5, six cells in all: a shuttle at (10, 20) tries
            // rows 20 to 15 in column 10.
            for (int i = 0, range = 5; i <= range; i++)
            {
                var y = _mapObstacle.Position.Y - i;
                CellPosition cellPosition = new CellPosition(x, y);

                var cell = _mapGrid.GetCell(cellPosition);
                if (cell == null)
                {
                    continue;
                }

                // Cells off the grid (null) or with IsObjBlockPass set are skipped.
                if (cell.IsObjBlockPass)
                {
                    continue;
                }
                return cellPosition;
            }

            // When all six cells fail, the shuttle's own cell is returned after the error is
            // logged.
            Debug.LogError("Couldn't Find Possible Spawn!");
            return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y);
        }
    }
}
