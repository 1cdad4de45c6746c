/*
 * Runs a map door as a state machine (Closed, Opened, Blocked, Shattered, Remains) with a separate
 * damage tier, and keeps grid cells, visuals and turns in step with it. Each transition sets
 * State, stamps the visual-state id, toggles the shadow caster, plays the tier's frame sequence on
 * the back, front and bloom animators together, then rewrites cell flags and refreshes fog.
 * Animator events drive RefreshSortingOrder and RefreshSprite, so the draw order and resting frame
 * settle once motion ends. Auto-closing is handed to a DoorCloser on the turn controller, which is
 * saved and re-wired in OnAfterLoad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class Door : MapObstacleComponent, IAfterLoad
    {
        /// <summary>
        /// Which way the door faces. Horizontal doors also touch the cell above (Y + 1) when sight
        /// flags and draw order are computed.
        /// </summary>
        public enum Orientation
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Damage tier, kept apart from DoorState. Normal and Damaged choose between the undamaged
        /// and damaged frame sets. Shattered1 and Shattered2 choose shattered frames 0 and 1.
        /// Collapsed chooses CollapsedSprite once the door is remains.
        /// </summary>
        public enum DamagedState
        {
            Normal,
            Damaged,
            Shattered1,
            Shattered2,
            Collapsed
        }

        /// <summary>
        /// Functional state. Closed, Blocked and Shattered use the closed sorting order; Opened and
        /// Remains use the opened one.
        /// </summary>
        public enum DoorState
        {
            Closed,
            Opened,
            Blocked,
            Shattered,
            Remains
        }

        /// <summary>
        /// Visibility-based draw level. A larger value means more visible, and RefreshDrawOrder
        /// relies on this to keep the highest level found: AboveAll (-1) beats UnderExplored (-2),
        /// which beats UnderAll (-3).
        /// </summary>
        public enum DrawOrder
        {
            AboveAll = -1,
            UnderExplored = -2,
            UnderAll = -3
        }

        public string LocalizationKey;
        [SerializeField] private int _closedSortingOrder;
        /// <summary>
        /// Renderer sorting order for the Opened and Remains states; Closed, Blocked and Shattered
        /// use _closedSortingOrder.
        /// </summary>
        [SerializeField] private int _openedSortingOrder = -5;
        public bool AutoClose;
        /// <summary>
        /// Number of turns each spawned DoorCloser counts down before it tries to close the door.
        /// </summary>
        public int AutoCloseDuration = 5;
        public bool CanBePierced;
        public bool BlockSight = true;
        public bool AllowBlock = true;
        public Orientation DoorOrientation;
        /// <summary>
        /// Fractions of MaxHealth at which ReceiveDamage changes tier. At or above DamagedPercent
        /// the door is Damaged, from ShatteredPercent up to DamagedPercent it is Shattered1, and
        /// below ShatteredPercent it is Shattered2.
        /// </summary>
        public float DamagedPercent = 0.75f;
        public float ShatteredPercent = 0.25f;

        public FrameAnimator FrameAnimator;
        public FrameAnimator FrontFrameAnimator;
        public FrameAnimator BloomLightFrameAnimator;

        public SpriteOutline FrontSpriteOutline;

        public GameObject ShadowCaster;

        public SpriteRenderer BloomLight;

        public SpriteRenderer UnexploredCover;
        public SpriteRenderer UnderDoorCover;
        public SpriteRenderer VerticalTopCover;

        public Sprite UnexploredLeft;
        public Sprite UnexploredRight;

        /// <summary>
        /// Parallel lists: the front sprite for a back sprite is the entry at the same index, so
        /// both lists must keep the same length and order.
        /// </summary>
        public List<Sprite> AllDoorBackSprites;
        public List<Sprite> AllDoorFrontSprites;

        /// <summary>
        /// Frame sequences play from first to last, and the last frame is the resting pose after
        /// the action. The first frame of the open sequence also serves as the closed pose.
        /// </summary>
        public Sprite[] OpenUndamagedDoorSprites;
        public Sprite[] OpenUndamagedBloomLightSprites;

        public Sprite[] FailCloseUndamagedDoorSprites;
        public Sprite[] FailCloseUndamagedBloomLightSprites;

        public Sprite[] FailCloseDamagedDoorSprites;
        public Sprite[] FailCloseDamagedBloomLightSprites;

        public Sprite[] BlockUndamagedDoorSprites;
        public Sprite[] BlockUndamagedBloomLightSprites;

        public Sprite[] OpenDamagedDoorSprites;
        public Sprite[] OpenDamagedBloomLightSprites;

        public Sprite[] BlockDamagedDoorSprites;
        public Sprite[] BlockDamagedBloomLightSprites;

        /// <summary>
        /// RefreshSprite indexes this array directly: 0 for Shattered1, 1 for Shattered2 and 2 for
        /// remains that did not collapse, so it needs at least three entries.
        /// </summary>
        public Sprite[] ShatteredSprites;
        public Sprite CollapsedSprite;
        public Sprite UnderCoverCollapsedSprite;
        public Sprite VetricalTopCollapsedSprite;

        public float OpenDoorFramerate;
        public float BlockDoorFramerate;
        public float CloseDoorFramerate;
        public float FailCloseDoorFramerate;

        public float OpenDoorPauseDuration;
        public float BlockDoorPauseDuration;
        public float CloseDoorPauseDuration;

        /// <summary>
        /// ReceiveDamage ignores any hit whose damage is at or below Armor.
        /// </summary>
        public int MaxHealth;
        public int Armor;

        /// <summary>
        /// Persisted together with health, the pending auto-closer and the damage tier. OnAfterLoad
        /// rebuilds cell flags, sprites and sorting from these values.
        /// </summary>
        [Save] public DoorState State { get; private set; }
        [Save] private int _health;
        [Save] private DoorCloser _doorCloser;
        [Save] private DamagedState _damagedState;

        /// <summary>
        /// Not saved; only the transition methods set it, and UpdateShadowCaster reads it.
        /// </summary>
        private bool _isShadowCasterEnabled;

        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly MapEntities _mapEntities;
        [Inject] private readonly MapController _mapController;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly Visibilities _visibilities;
        [Inject] private readonly FireController _fireController;

        /// <summary>
        /// One static list shared by every Door, cleared before and after each PlayDoorFrontSprites
        /// call.
        /// </summary>
        private static readonly List<Sprite> _spritesCache = new List<Sprite>();

        /// <summary>
        /// Holds the last result of RefreshDrawOrder. Close, fail and destruction sounds play only
        /// when it is AboveAll.
        /// </summary>
        private DrawOrder _lastDrawOrder = DrawOrder.UnderAll;

        /// <summary>
        /// Mirrors the choice RefreshSortingOrder makes, without the animation guards.
        /// </summary>
        public int CurrentSortingOrder
        {
            get
            {
                switch (State)
                {
                    case DoorState.Closed:
                    case DoorState.Blocked:
                    case DoorState.Shattered:
                        return _closedSortingOrder;
                    case DoorState.Opened:
                    case DoorState.Remains:
                    default:
                        return _openedSortingOrder;
                }
            }
        } 
        
        public override bool IsInteractable => true;
        
        public int Health => _health;
        public DamagedState DamageState => _damagedState;
        public DrawOrder LastDrawOrder => _lastDrawOrder;

        /// <summary>
        /// Rebuilds runtime state from saved fields. A saved DoorCloser carries only its position
        /// and counters, so it gets the injected services back and rejoins the turn order.
        /// </summary>
        public void OnAfterLoad()
        {
            if (_doorCloser != null)
            {
                _doorCloser.Initialize(_mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _turnController);
                _turnController.AddContender(_doorCloser);
            }
            RefreshSprite();
            RefreshSortingOrder();

            // Sight blocking per state: open doors and remains never block. A shattered door keeps
            // BlockSight only at Shattered1, which matches what ReceiveDamage and ShatterDoor set
            // during play.
            var blockSight = BlockSight;
            MapCellSpecialFlag specialFlag = MapCellSpecialFlag.None;
            switch (State)
            {
                case DoorState.Closed:
                    specialFlag = MapCellSpecialFlag.ClosedDoor;
                    break;
                case DoorState.Opened:
                    blockSight = false;
                    specialFlag = MapCellSpecialFlag.OpenedDoor;
                    break;
                case DoorState.Blocked:
                    specialFlag = MapCellSpecialFlag.BlockedDoor;
                    break;
                case DoorState.Shattered:
                    blockSight = BlockSight && _damagedState == DamagedState.Shattered1;
                    specialFlag = MapCellSpecialFlag.ShatteredDoor;
                    break;
                case DoorState.Remains:
                    blockSight = false;
                    specialFlag = MapCellSpecialFlag.DoorRemains;
                    break;
            }
            SetOccupiedCellsFlags(blockSight, specialFlag);
            SetVisualStateId();
            
        }

        /// <summary>
        /// Only the back animator's events drive sorting and resting-frame updates; the front and
        /// bloom animators are not subscribed.
        /// </summary>
        private void OnEnable()
        {
            FrameAnimator.OnAnimationStarted += AnimationStarted;
            FrameAnimator.OnAnimationEnded += AnimationEnded;
        }

        private void OnDisable()
        {
            FrameAnimator.OnAnimationStarted -= AnimationStarted;
            FrameAnimator.OnAnimationEnded -= AnimationEnded;
        }

        /// <summary>
        /// When opening, State is already Opened as the animation starts, so AnimationStarted
        /// leaves the closed order in place and only this call lowers it to _openedSortingOrder.
        /// When closing, AnimationStarted applies the closed order at once and this call changes
        /// nothing. Either way the door draws at the closed order while it moves, and
        /// ignoreAnimator makes the resting frame apply here.
        /// </summary>
        private void AnimationEnded()
        {
            RefreshSortingOrder(forbidClosed:true);
            RefreshSprite(true);
        }

        /// <summary>
        /// Can only apply the closed order; see AnimationEnded for the full trace.
        /// </summary>
        private void AnimationStarted()
        {
            RefreshSortingOrder(forbidOpened:true);
        }

        /// <summary>
        /// A fresh spawn starts at full health as a closed door that blocks sight according to
        /// BlockSight. RefreshSprite is not called here.
        /// </summary>
        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _health = MaxHealth;
            SetOccupiedCellsFlags(BlockSight, MapCellSpecialFlag.ClosedDoor);
            SetVisualStateId();
            RefreshSortingOrder();
        }

        /// <summary>
        /// Clears sight blocking and the special flag from the occupied cells, plus sight blocking
        /// on the cell above a horizontal door.
        /// </summary>
        public override void OnMapObstacleDestroyed()
        {
            base.OnMapObstacleDestroyed();
            SetOccupiedCellsFlags(false, MapCellSpecialFlag.None);
        }

        /// <summary>
        /// The extra renderers follow the main one. The shadow caster is re-evaluated because its
        /// rule depends on IsRendering.
        /// </summary>
        public override void SetRendering(bool isRendering)
        {
            base.SetRendering(isRendering);
            if (VerticalTopCover != null)
            {
                VerticalTopCover.enabled = isRendering;
            }
            if (FrontFrameAnimator != null)
            {
                FrontFrameAnimator.Renderer.enabled = isRendering;
            }
            if (UnderDoorCover != null)
            {
                UnderDoorCover.enabled = isRendering;
            }
            if (BloomLight != null)
            {
                BloomLight.enabled = isRendering;
            }
            UpdateShadowCaster();
        }

        /// <summary>
        /// A door counts as cover only when it is open or reduced to remains; closed, blocked and
        /// shattered doors do not.
        /// </summary>
        public bool CanBeTreatedAsCover()
        {
            if (State == DoorState.Blocked ||
                State == DoorState.Closed ||
                State == DoorState.Shattered)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the 3x3 block around the door, its own cell included. Cells that GetCell returns
        /// as null are skipped.
        /// </summary>
        public bool HasUnexploredAreasNearby()
        {
            for (var x = _mapObstacle.Position.X - 1; x <= _mapObstacle.Position.X + 1; x++)
            {
                for (var y = _mapObstacle.Position.Y - 1; y <= _mapObstacle.Position.Y + 1; y++)
                {
                    var cell = _mapGrid.GetCell(x, y);
                    if (cell!=null && !cell.IsExplored)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the draw level from the most visible cell the door touches. For vertical doors, it
        /// also places the unexplored cover on the side whose neighbour is unexplored.
        /// </summary>
        public void RefreshDrawOrder()
        {
            // Starts at the lowest level, and ChangeDrawOrder only ever raises it, so one seen
            // cell makes the result AboveAll whatever the cell order. Example: an explored but
            // unseen cell followed by a seen cell gives UnderExplored (-2), then AboveAll (-1).
            var newDrawOrder = DrawOrder.UnderAll;
            foreach (var point in _mapObstacle.OccupiedCells)
            {
                var mapCell = _mapGrid.GetCell(point);
                if (mapCell.isSeen)
                {
                    ChangeDrawOrder(DrawOrder.AboveAll);
                }
                else if (mapCell.IsExplored)
                {
                    ChangeDrawOrder(DrawOrder.UnderExplored);
                }

                // Horizontal doors also count the cell above each occupied cell.
                if (DoorOrientation == Orientation.Horizontal)
                {
                    var mapCell2 = _mapGrid.GetCell(new CellPosition(point.X, point.Y + 1));
                    if (mapCell2.isSeen)
                    {
                        ChangeDrawOrder(DrawOrder.AboveAll);
                    }
                    else if (mapCell2.IsExplored)
                    {
                        ChangeDrawOrder(DrawOrder.UnderExplored);
                    }
                }
            }

            // An unexplored left neighbour puts the cover on the left with a +0.06 offset.
            // Otherwise an unexplored right neighbour puts it at -0.06. If both neighbours are
            // explored, the cover is hidden. The left check wins when both sides are unexplored.
            if (DoorOrientation == Orientation.Vertical)
            {
                var mapCell2 = _mapGrid.GetCell(
                    new CellPosition(_mapObstacle.Position.X - 1, _mapObstacle.Position.Y));
                var mapCell3 = _mapGrid.GetCell(
                    new CellPosition(_mapObstacle.Position.X + 1, _mapObstacle.Position.Y));
                if (!mapCell2.IsExplored && !mapCell2.IsExplored)
                {
                    UnexploredCover.sprite = UnexploredLeft;
                    UnexploredCover.transform.localPosition = new Vector3(0.06f, 0.0f, 0.0f);
                    UnexploredCover.transform.localScale = new Vector3(3.0f, 1.0f, 1.0f);
                    UnexploredCover.gameObject.SetActive(true);
                }
                else if (!mapCell3.IsExplored && !mapCell3.IsExplored)
                {
                    UnexploredCover.transform.localPosition = new Vector3(-0.06f, 0.0f, 0.0f);
                    UnexploredCover.transform.localScale = new Vector3(3.0f, 1.0f, 1.0f);
                    UnexploredCover.sprite = UnexploredRight;
                    UnexploredCover.gameObject.SetActive(true);
                }
                else
                {
                    UnexploredCover.gameObject.SetActive(false);
                }
            }

            // Stored for the sound checks in CloseDoor, PlayFailOpen and MakeRemains.
            _lastDrawOrder = newDrawOrder;
            
             
            // Keeps the larger enum value, that is, the more visible level.
            void ChangeDrawOrder(DrawOrder newOrder)
            {
                if (newOrder > newDrawOrder)
                {
                    newDrawOrder = newOrder;
                }
            }
        }

        /// <summary>
        /// Only Closed and Opened toggle. In any other state nothing moves, but the player's hand
        /// action is still propagated to effects.
        /// </summary>
        public override void DoInteraction()
        {
            switch (State)
            {
                case DoorState.Closed:
                    OpenDoor(false, true);
                    break;
                case DoorState.Opened:
                    CloseDoor();
                    break;
            }
            _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
        }

        /// <summary>
        /// The front layer copies the main obstacle's outline color and tint, so both halves
        /// highlight alike.
        /// </summary>
        public override void Highlight(bool val)
        {
            base.Highlight(val);
            if (FrontFrameAnimator == null)
            {
                return;
            }
            FrontSpriteOutline.color = _mapObstacle.spriteOutline.color;
            FrontSpriteOutline.enabled = val;
            FrontFrameAnimator.Renderer.color = _mapObstacle.Renderer.color;
        }
        
        public override void SetOutlineBorder(bool val)
        {
            base.SetOutlineBorder(val);
            
            if (FrontFrameAnimator == null)
            {
                return;
            }
            FrontSpriteOutline.enabled = val;
        }

        /// <summary>
        /// Opens the door, either animated or instantly. Unlike the close sound, the open sound
        /// ignores draw order and plays whenever withSound is set.
        /// </summary>
        public void OpenDoor(bool instant = false, bool withSound=true, float volume = 1f)
        {
            if (withSound)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.OpenTheDoor, volume);
            }

            State = DoorState.Opened;
            SetVisualStateId();
            // Every opening with AutoClose creates and registers a new DoorCloser. Closing,
            // blocking, shattering and MakeRemains kill the pending one.
            if (AutoClose)
            {
                _doorCloser = new DoorCloser(_mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _turnController, _mapObstacle.Position, AutoCloseDuration);
                _turnController.AddContender(_doorCloser);
            }

            // The unexplored cover is hidden as soon as the door opens.
            if (UnexploredCover != null)
            {
                UnexploredCover.gameObject.SetActive(false);
            }
            _isShadowCasterEnabled = false;
            UpdateShadowCaster();
            var sprites = _damagedState == DamagedState.Normal
                ? OpenUndamagedDoorSprites
                : OpenDamagedDoorSprites;
            var bloomLightSprites = _damagedState == DamagedState.Normal
                ? OpenUndamagedBloomLightSprites
                : OpenDamagedBloomLightSprites;
            // Instant mode stops every animator and jumps straight to the last frame of each
            // sequence.
            if (instant)
            {
                StopAnimators();
                _mapObstacle.Renderer.sprite = sprites[sprites.Length - 1];
                SetFrontSprite(sprites[sprites.Length - 1]);
                if (BloomLight != null)
                {
                    BloomLight.sprite = bloomLightSprites[bloomLightSprites.Length - 1];
                }
            }
            else
            {
                FrameAnimator.SetSprites(sprites);
                FrameAnimator.SetFramerate(OpenDoorFramerate);
                FrameAnimator.Play();
                PlayDoorFrontSprites(sprites, OpenDoorFramerate);

                if (BloomLightFrameAnimator != null)
                {
                    BloomLightFrameAnimator.SetSprites(bloomLightSprites);
                    BloomLightFrameAnimator.SetFramerate(OpenDoorFramerate);
                    BloomLightFrameAnimator.Play();
                }
            }
            // An open door never blocks sight. Fog and minimap are recomputed so the new view
            // shows at once.
            SetOccupiedCellsFlags(false, MapCellSpecialFlag.OpenedDoor);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                _mapRenderer, _mapEntities, _mapGrid,
                _fireController, _visibilities);
        }

        /// <summary>
        /// Plays the FailClose frame sequence for the current tier without changing State or cell
        /// flags. If the tier's sequence is empty, nothing plays and no sound is made.
        /// </summary>
        public void PlayFailOpen()
        {
            var sprites = _damagedState == DamagedState.Normal
                ? FailCloseUndamagedDoorSprites
                : FailCloseDamagedDoorSprites;
            var bloomLightSprites = _damagedState == DamagedState.Normal
                ? FailCloseUndamagedBloomLightSprites
                : FailCloseDamagedBloomLightSprites;

            if (sprites.Length == 0)
            {
                return;
            }
            
            if (_lastDrawOrder == DrawOrder.AboveAll)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.DoorFailOpen);
            }
            
            FrameAnimator.SetSprites(sprites);
            FrameAnimator.SetFramerate(FailCloseDoorFramerate);
            FrameAnimator.Play();
            PlayDoorFrontSprites(sprites, FailCloseDoorFramerate);

            if (BloomLightFrameAnimator != null)
            {
                BloomLightFrameAnimator.SetSprites(bloomLightSprites);
                BloomLightFrameAnimator.SetFramerate(FailCloseDoorFramerate);
                BloomLightFrameAnimator.Play();
            }
        }

        /// <summary>
        /// Closing plays the open sequence in reverse, so the same frames serve both directions.
        /// </summary>
        public void CloseDoor()
        {
            if (_lastDrawOrder == DrawOrder.AboveAll)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.CloseTheDoor);
            }

            // Kill only sets a flag; the closer removes itself from the turn order on its next
            // action point.
            _doorCloser?.Kill();
            _doorCloser = null;
            State = DoorState.Closed;
            SetVisualStateId();
            _isShadowCasterEnabled = true;
            UpdateShadowCaster();
            
            var sprites = _damagedState == DamagedState.Normal
                ? OpenUndamagedDoorSprites
                : OpenDamagedDoorSprites;
            var bloomLightSprites = _damagedState == DamagedState.Normal
                ? OpenUndamagedBloomLightSprites
                : OpenDamagedBloomLightSprites;

            FrameAnimator.SetSprites(sprites);
            FrameAnimator.Reverse();
            FrameAnimator.SetFramerate(CloseDoorFramerate);
            FrameAnimator.Play();
            PlayDoorFrontSprites(sprites, CloseDoorFramerate, true);

            if (BloomLightFrameAnimator != null)
            {
                BloomLightFrameAnimator.SetSprites(bloomLightSprites);
                BloomLightFrameAnimator.Reverse();
                BloomLightFrameAnimator.SetFramerate(CloseDoorFramerate);
                BloomLightFrameAnimator.Play();
            }
            // Restores sight blocking from BlockSight before the fog refresh, so the recompute
            // sees the closed door.
            SetOccupiedCellsFlags(BlockSight, MapCellSpecialFlag.ClosedDoor);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                _mapRenderer,
                _mapEntities, _mapGrid, _fireController,
                _visibilities);
        }

        /// <summary>
        /// Passing refreshFog as false lets a caller skip the fog and minimap recompute.
        /// </summary>
        public void BlockDoor(bool withSound = true, bool refreshFog = true)
        {
            if (withSound)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.BlockTheDoor);
            }
            _doorCloser?.Kill();
            _doorCloser = null;
            State = DoorState.Blocked;
            SetVisualStateId();
            var sprites = _damagedState == DamagedState.Normal
                ? BlockUndamagedDoorSprites
                : BlockDamagedDoorSprites;
            var bloomLightSprites = _damagedState == DamagedState.Normal
                ? BlockUndamagedBloomLightSprites
                : BlockDamagedBloomLightSprites;
            _isShadowCasterEnabled = true;
            UpdateShadowCaster();

            FrameAnimator.SetSprites(sprites);
            FrameAnimator.SetFramerate(BlockDoorFramerate);
            FrameAnimator.Play();
            PlayDoorFrontSprites(sprites, BlockDoorFramerate);

            if (BloomLightFrameAnimator != null)
            {
                BloomLightFrameAnimator.SetSprites(bloomLightSprites);
                BloomLightFrameAnimator.SetFramerate(BlockDoorFramerate);
                BloomLightFrameAnimator.Play();
            }
            SetOccupiedCellsFlags(BlockSight, MapCellSpecialFlag.BlockedDoor);
            if (refreshFog)
            {
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                    _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            }
        }

        /// <summary>
        /// Switches to Shattered with no animation and no sprite change; ReceiveDamage calls
        /// RefreshSprite afterwards. Sight is no longer blocked.
        /// </summary>
        public void ShatterDoor()
        {
            _doorCloser?.Kill();
            _doorCloser = null;
            State = DoorState.Shattered;
            SetVisualStateId();
            _isShadowCasterEnabled = false;
            UpdateShadowCaster();
            
            SetOccupiedCellsFlags(false, MapCellSpecialFlag.ShatteredDoor);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                _mapRenderer, _mapEntities, _mapGrid,
                _fireController, _visibilities);
        }

        /// <summary>
        /// Terminal state: health is forced to 0 and any closer is killed. The shadow caster goes
        /// off because UpdateShadowCaster always disables it for Remains.
        /// </summary>
        public void MakeRemains()
        {
            _doorCloser?.Kill();
            _doorCloser = null;
            State = DoorState.Remains;
            _health = 0;
            SetVisualStateId();
            _isShadowCasterEnabled = false;
            UpdateShadowCaster();
            if (_lastDrawOrder == DrawOrder.AboveAll)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.DoorDestroyed);
            }

            SetOccupiedCellsFlags(false, MapCellSpecialFlag.DoorRemains);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles,
                _mapRenderer, _mapEntities, _mapGrid,
                _fireController, _visibilities);
        }

        public void SetHealth(int hp)
        {
            _health = hp;
        }

        /// <summary>
        /// The tier is set to Collapsed before MakeRemains and RefreshSprite, so the remains use
        /// CollapsedSprite instead of ShatteredSprites[2]. The cover sprites then switch to their
        /// collapsed versions.
        /// </summary>
        public void Collapse()
        {
            _health = 0;
            _damagedState = DamagedState.Collapsed;
            SetVisualStateId();
            MakeRemains();
            RefreshSprite();
            
            if (UnderDoorCover != null)
            {
                UnderDoorCover.sprite = UnderCoverCollapsedSprite;
            }
            if (VerticalTopCover != null)
            {
                VerticalTopCover.sprite = VetricalTopCollapsedSprite;
            }
        }

        /// <summary>
        /// Returns true only on the hit that destroys the door; ignored hits and partial damage
        /// return false.
        /// </summary>
        public bool ReceiveDamage(short damage)
        {
            // Hits not above Armor, and any hit on remains, change nothing. Example: with Armor 3,
            // damage 3 is ignored and damage 4 applies.
            if (damage <= Armor || State == DoorState.Remains)
            {
                return false;
            }

            _health -= damage;
            if (_health <= 0)
            {
                MakeRemains();
                RefreshSprite();
                return true;
            }
            
            // Example with MaxHealth 100, DamagedPercent 0.75 and ShatteredPercent 0.25. Health 80
            // gives 0.8, so the tier becomes Damaged. Health 50 gives 0.5, so State becomes
            // Shattered at Shattered1 and sight is still blocked according to BlockSight. Health
            // 10 gives 0.1, so the tier becomes Shattered2 via ShatterDoor, which stops sight
            // blocking.
            var percent = (float)_health / MaxHealth;
            if (percent >= DamagedPercent)
            {
                _damagedState = DamagedState.Damaged;
                SetVisualStateId();
            }
            else if (percent >= ShatteredPercent && percent < DamagedPercent)
            {
                State = DoorState.Shattered;
                _damagedState = DamagedState.Shattered1;
                SetVisualStateId();
                SetOccupiedCellsFlags(BlockSight, MapCellSpecialFlag.ShatteredDoor);
            }
            else if (percent > Mathf.Epsilon && percent < ShatteredPercent)
            {
                _damagedState = DamagedState.Shattered2;
                SetVisualStateId();
                ShatterDoor();
            }
            // Applies the resting frame unless an animation is running.
            RefreshSprite();
   
            return false;
        }

        /// <summary>
        /// Sets the resting frame for the current state and tier on the back, front and bloom
        /// renderers. Unless ignoreAnimator is set, it does nothing while the back animator is
        /// playing.
        /// </summary>
        public void RefreshSprite(bool ignoreAnimator=false)
        {
            if (FrameAnimator.IsPlaying && !ignoreAnimator)
            {
                return;
            }
            Sprite sprite = null;
            Sprite bloomLightSprite = null;
            switch (State)
            {
                // A closed door shows the first frame of the tier's open sequence.
                case DoorState.Closed:
                    switch (_damagedState)
                    {
                        case DamagedState.Normal:
                            sprite = OpenUndamagedDoorSprites[0];
                            if (BloomLight != null)
                            {
                                bloomLightSprite = OpenUndamagedBloomLightSprites[0];
                            }
                            break;
                        case DamagedState.Damaged:
                            sprite = OpenDamagedDoorSprites[0];
                            if (BloomLight != null)
                            {
                                bloomLightSprite = OpenDamagedBloomLightSprites[0];
                            }

                            break;
                    }

                    break;
                // A blocked door rests on the last frame of its block sequence.
                case DoorState.Blocked:
                    switch (_damagedState)
                    {
                        case DamagedState.Normal:
                            sprite = BlockUndamagedDoorSprites[BlockUndamagedDoorSprites.Length - 1];
                            if (BloomLight != null)
                            {
                                bloomLightSprite = BlockUndamagedBloomLightSprites[BlockUndamagedBloomLightSprites.Length - 1];
                            }

                            break;
                        case DamagedState.Damaged:
                            sprite = BlockDamagedDoorSprites[BlockDamagedDoorSprites.Length - 1];
                            if (BloomLight != null)
                            {
                                bloomLightSprite = BlockDamagedBloomLightSprites[BlockDamagedBloomLightSprites.Length - 1];
                            }

                            break;
                    }

                    break;
                // Shattered states set no bloom sprite, so BloomLight is cleared below.
                case DoorState.Shattered:
                    switch (_damagedState)
                    {
                        case DamagedState.Shattered1:
                            sprite = ShatteredSprites[0];
                            break;
                        case DamagedState.Shattered2:
                            sprite = ShatteredSprites[1];
                            break;
                    }

                    break;
                case DoorState.Remains:
                    if (_damagedState == DamagedState.Collapsed)
                    {
                        sprite = CollapsedSprite;
                    }
                    else
                    {
                        sprite = ShatteredSprites[2];
                    }

                    break;
                case DoorState.Opened:
                    // The door sprite comes from the open set of the damage tier, as the glow
                    // does.
                    sprite = _damagedState == DamagedState.Normal ?
                        OpenUndamagedDoorSprites[OpenUndamagedDoorSprites.Length - 1] :
                        OpenDamagedDoorSprites[OpenDamagedDoorSprites.Length - 1];
                    if (OpenUndamagedBloomLightSprites.Length != 0 &&
                        OpenDamagedBloomLightSprites.Length != 0)
                    {
                        bloomLightSprite = _damagedState == DamagedState.Normal ?
                            OpenUndamagedBloomLightSprites[OpenUndamagedBloomLightSprites.Length - 1] :
                            OpenDamagedBloomLightSprites[OpenDamagedBloomLightSprites.Length - 1];
                    }

                    break;
            }
            // The front sprite is derived from the back sprite through the parallel lists.
            _mapObstacle.Renderer.sprite = sprite;
            SetFrontSprite(sprite);
            if (BloomLight != null)
            {
                BloomLight.sprite = bloomLightSprite;
            }
            SetVisualStateId();
        }
        
        /// <summary>
        /// Sight blocking goes on every occupied cell, and on the cell above a horizontal door. The
        /// special flag goes only on Floor or LowGround cells, so other cell types keep their own
        /// flag, and the cell above never gets it.
        /// </summary>
        private void SetOccupiedCellsFlags(bool blockSight, MapCellSpecialFlag specialFlag)
        {
            if (DoorOrientation == Orientation.Horizontal)
            {
                var mapCell = _mapGrid.GetCell(_mapObstacle.Position.X, _mapObstacle.Position.Y + 1);
                if (mapCell != null)
                {
                    mapCell.isObjBlockSight = blockSight;
                }
            }

            foreach (var point in _mapObstacle.OccupiedCells)
            {
                var mapCell = _mapGrid.GetCell(point);
                mapCell.isObjBlockSight = blockSight;
                if (mapCell.Type == MapCellType.Floor || mapCell.Type == MapCellType.LowGround)
                {
                    mapCell.specialFlag = specialFlag;
                }
            }
        }

        /// <summary>
        /// Any back sprite that is not in AllDoorBackSprites, null included, clears the front
        /// renderer.
        /// </summary>
        private void SetFrontSprite(Sprite sprite)
        {
            if (FrontFrameAnimator == null)
            {
                return;
            }

            if (!AllDoorBackSprites.Contains(sprite))
            {
                FrontFrameAnimator.Renderer.sprite = null;
                return;
            }
            FrontFrameAnimator.Renderer.sprite = AllDoorFrontSprites[AllDoorBackSprites.IndexOf(sprite)];
        }

        /// <summary>
        /// Builds the front sequence frame by frame from the back sequence through the parallel
        /// lists. It then plays it with the same framerate and direction, so the two layers stay in
        /// lockstep.
        /// </summary>
        private void PlayDoorFrontSprites(Sprite[] sprites, float framerate, bool reverse = false)
        {
            if (FrontFrameAnimator == null)
            {
                return;
            }
            _spritesCache.Clear();
            foreach (var sprite in sprites)
            {
                _spritesCache.Add(AllDoorFrontSprites[AllDoorBackSprites.IndexOf(sprite)]);
            }
            FrontFrameAnimator.SetSprites(_spritesCache);
            _spritesCache.Clear();
            if (reverse)
            {
                FrontFrameAnimator.Reverse();
            }
            FrontFrameAnimator.SetFramerate(framerate);
            FrontFrameAnimator.Play();
            SetVisualStateId();
        }

        private void StopAnimators()
        {
            FrameAnimator.Stop();
            if (FrontFrameAnimator !=null)
            {
                FrontFrameAnimator.Stop();
            }
            if (BloomLightFrameAnimator !=null)
            {
                BloomLightFrameAnimator.Stop();
            }
        }

        private void SetVisualStateId()
        {
            // Example: an open, undamaged vertical door gives Opened Normal Vertical.
            _mapObstacle.CurrentVisualStateId = $"{State} {_damagedState} {DoorOrientation}";
        }

        /// <summary>
        /// The caster is always off for remains. Otherwise it is off only while the door is
        /// rendering with the caster flag false. Example: a rendering open door has it off, and a
        /// rendering closed door has it on.
        /// </summary>
        private void UpdateShadowCaster()
        {
            var enable = (_mapObstacle.IsRendering && !_isShadowCasterEnabled 
                          || State == DoorState.Remains) == false;
            ShadowCaster.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Animation events pass forbidClosed or forbidOpened to block one of the two assignments.
        /// With neither set, the order matches CurrentSortingOrder.
        /// </summary>
        private void RefreshSortingOrder(bool forbidClosed=false, bool forbidOpened=false)
        {
            switch (State)
            {
                case DoorState.Closed:
                case DoorState.Blocked:
                case DoorState.Shattered:
                    if (!forbidClosed)
                    {
                        _mapObstacle.Renderer.sortingOrder = _closedSortingOrder;
                    }
                    
                    break;
                case DoorState.Opened:
                case DoorState.Remains:
                default:
                    if (!forbidOpened)
                    {
                        _mapObstacle.Renderer.sortingOrder = _openedSortingOrder;
                    }
                   
                    break;
            }
        }
    }
}
