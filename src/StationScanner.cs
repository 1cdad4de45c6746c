/*
 * Holds three scan flags (exits, enemies, items) for a map station. Initialize sets a random
 * starting mix of flags. AddCellCharge turns them on one at a time, and UnPlug clears them.
 * Interaction copies the flags into the location metadata and opens the minimap. Once the
 * obstacle's destruction stage differs from the one recorded at Initialize, the animation stops
 * for good and `_animate` becomes false, which blocks interaction. FixedUpdate keeps the visual
 * state id at powered or unpowered, and TrySetSpriteRenderer maps that id back to a sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class StationScanner : MapObstacleComponent, IAfterLoad, IObstacleSpriteState
    {
        [SerializeField] private FrameAnimator _frameAnimator;
        [SerializeField] private Sprite[] _normalSprites;
        [SerializeField] private Sprite[] _emptySprites;

        public int RechargeCost = 5;

        [Save] public bool ScanExits { get; set; }
        [Save] public bool ScanEnemies { get; set; }
        [Save] public bool ScanItems { get; set; }
        [Save] private bool _animate = true;

        private readonly string _poweredVisualState = "powered";
        private readonly string _unpoweredVisualState = "unpowered";

        [Save]
        private int _prevStage;

        private ObstacleHealth _obstacleHealth;
        [Inject(allowNull: true)] private readonly LocationMetadata _locationMetadata;

        /// <summary>
        /// Comes straight from global data, so every scanner shares the same list.
        /// </summary>
        public List<string> BatteryIds => Data.Global.ValidRechargeBatteries;

        /// <summary>
        /// Follows `_animate`, so the scanner stops being interactable once its destruction stage
        /// has changed.
        /// </summary>
        public override bool IsInteractable => _animate;

        private void FixedUpdate()
        {
            if (!_animate)
                return;
            var hasPower = ScanItems || ScanEnemies || ScanExits;
            // Runs every physics step so the state id stays in step with the flags, which can
            // change through AddCellCharge, UnPlug or Initialize.
            _mapObstacle.CurrentVisualStateId = hasPower ? _poweredVisualState : _unpoweredVisualState;
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            _prevStage = _obstacleHealth.GetCurrentDestructionStage();

            // The integer Range excludes its upper bound, so chance is 0 to 3 with equal odds. A 0
            // leaves every flag off, and each higher value turns on one more flag in the order
            // items, enemies, exits.
            var chance = UnityEngine.Random.Range(0, 4);

            // Have one enabled from the start at most of the time.
            ScanExits = false;
            ScanEnemies = false;
            ScanItems = false;

            switch (chance)
            {
                case 1:
                    ScanItems = true;
                    break;
                case 2:
                    ScanItems = true;
                    ScanEnemies = true;
                    break;
                case 3:
                    ScanExits = true;
                    ScanEnemies = true;
                    ScanItems = true;
                    break;
                default:
                    break;
            }
        }

        public void OnAfterLoad()
        {
            if (!_animate)
                _frameAnimator.Stop();
        }

        /// <summary>
        /// Fills the flags in a fixed order: items, then enemies, then exits. After all three are
        /// on, further calls only set ScanExits again.
        /// </summary>
        public void AddCellCharge()
        {
            if (!ScanItems)
                ScanItems = true;
            else if (!ScanEnemies)
                ScanEnemies = true;
            else
                ScanExits = true;
            RefreshVisual();
        }

        public void UnPlug()
        {
            ScanItems = false;
            ScanEnemies = false;
            ScanExits = false;
            RefreshVisual();
        }

        /// <summary>
        /// `_prevStage` is not updated here, so the comparison is always against the stage from
        /// Initialize or the save. Any stage change stops the animation permanently.
        /// </summary>
        public override void OnMapObstacleHealthChanged(float delay)
        {
            var stage = _obstacleHealth.GetCurrentDestructionStage();
            if (_prevStage != stage)
            {
                _frameAnimator.Stop();
                _animate = false;
            }
        }

        public override void RefreshVisual()
        {
            if (_animate)
            {
                var hasPower = ScanItems || ScanEnemies || ScanExits;
                _frameAnimator.SetSprites(hasPower ? _normalSprites : _emptySprites);
                _frameAnimator.Play();
            }

            // Runs even when not animating, so the collider tracks interactability after damage.
            _mapObstacle.BoxCollider.enabled = _mapObstacle.Interactable;
        }


        public override void DoInteraction()
        {
            if (!_animate)
                return;

            // Exits and items are OR-ed in, so a scan already granted for the location stays on.
            // Monsters are overwritten with this scanner's current flag.
            _locationMetadata.ScanExit |= ScanExits;
            _locationMetadata.ScanMonsters = ScanEnemies;
            _locationMetadata.ScanItems |= ScanItems;

            UI.Chain<MinimapScreen>().Show().SetBackOnBackgroundClick();
        }

        /// <summary>
        /// Resolves the two ids written in FixedUpdate to the first frame of the matching sprite
        /// array. Any other id returns false and leaves the renderer untouched.
        /// </summary>
        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            if (id == _unpoweredVisualState)
            {
                spriteRenderer.sprite = _emptySprites[0];
                return true;
            }

            if (id == _poweredVisualState)
            {
                spriteRenderer.sprite = _normalSprites[0];
                return true;
            }

            return false;
        }
    }
}
