/*
 * Runs an elevator-style obstacle that takes the player in or lets them out. DoPlayerIn and
 * DoPlayerOut lock controls and call Show, which stores the callback, target cell and sort order
 * and then plays the lift and floor frame animations. Each following step waits on
 * liftAnimator.OnAnimationEnded. Entry opens, walks the player in, closes and calls the callback;
 * exit hides the player, opens, walks the player out, closes and calls the callback. Every step
 * handler unsubscribes itself before moving on, so one animation end advances exactly one step.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Random = System.Random;

namespace MELLAFEN
{
    public class Dislocator : MapObstacleComponent
    {
        [SerializeField]
        private ObstacleHealth _targetHealth;

        [SerializeField]
        private SpriteRenderer _bgSpriteRenderer;

        [SerializeField]
        private GameObject _elevatorSpriteOutline;

        [SerializeField]
        private PortraitDescriptor _portraitDescriptor;

        public SpriteRenderer spRenderer;
        public FrameAnimator liftAnimator;
        public FrameAnimator floorAnimator;

        public float movePlayerDuration;
        public AnimationCurve movePlayerCurve;

        /// <summary>
        /// Sort order used while the player moves through the elevator; the value saved in Show is
        /// restored when the exit walk ends.
        /// </summary>
        public int SortingOrderDuringInteraction;

        [Save]
        public int ElevatorIndex { get; set; }

        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly TurnMetadata _turnMetadata;
        [Inject(false)] private readonly GameCamera _gameCamera;
        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly MapObstacles _mapObstacles;
        [Inject(false)] private readonly MapController _mapController;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        [Inject(false)] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] private readonly LocationMetadata _locationMetadata;
        [Inject(false)] private readonly Visibilities _visibilities;
        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly FireController _fireController;
        [Inject(false)] private readonly MapEntities _mapEntities;

        private bool _active;
        private bool _interactionForbiden;
        private CellPosition _correctInitialPosition;
        private int _originalSortOrder;
        /// <summary>
        /// Set by DoPlayerOut, so a later DoPlayerIn reverses both animators before they play.
        /// </summary>
        private bool _needReverseNextTime;

        /// <summary>
        /// Holds the callback from the latest Show and is called when the closing animation ends.
        /// </summary>
        private event Action _finishCallback;

        public event Action OnFinished = () => { };

        public void DoPlayerIn()
        {
            // Controls are locked before any animation starts.
            _turnMetadata.ForceLockControls(true);

            if (_needReverseNextTime)
            {
                liftAnimator.Reverse();
                floorAnimator.Reverse();
            }

            // The spawn cell is the target, so the player first walks to it and then into the
            // elevator.
            Show(true, GetSpawnPosition(), () =>
            {
                // While an evacuation is running, the flag is cleared and the callback stops here.
                if (_raidMetadata.WinCondition.EvacuationInProgress)
                {
                    _raidMetadata.WinCondition.EvacuationInProgress = false;
                    return;
                }

                var locationId = _locationMetadata.LocationUniqueId;

                var map = _raidMetadata.World.GetConnectionsMap(TransitionType.BramfaturaPortals);
                foreach (var connection in map.Connections)
                {
                    if (connection.From.LocationUniqueId.Equals(locationId))
                    {
                        return;
                    }

                    if (connection.To.LocationUniqueId.Equals(locationId))
                    {
                        return;
                    }
                }
            });
        }

        public void DoPlayerOut()
        {
            _turnMetadata.ForceLockControls(true);
            _needReverseNextTime = true;
            // The handler added here unlocks controls; it runs through _finishCallback after the
            // exit doors close.
            OnFinished += () =>
            {
                _turnMetadata.ForceLockControls(false);
            };
            // The exit path never reads the stored target cell and works from the player's own
            // position instead.
            Show(false, CellPosition.Zero, OnFinished);
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);

            // Paired with the unsubscribe in OnMapObstacleDestroyed; every health change redraws
            // the obstacle.
            _targetHealth.OnValueChanged += OnHealthChanged;
        }

        private void OnHealthChanged(int obj, bool stageChanged)
        {
            RefreshVisual();
        }

        public override void OnMapObstacleDestroyed()
        {
            _targetHealth.OnValueChanged -= OnHealthChanged;
        }

        public override void DoInteraction()
        {
            // While this flag is set, interaction does nothing.
            if (_interactionForbiden)
            {
                return;
            }

            base.DoInteraction();
            DoPlayerIn();
            return;
        }

        private IEnumerator ProcessAwaitTerminal()
        {
            // Checks once per frame while the narrative text screen is showing, then starts the
            // entry.
            while (UI.IsShowing<NarrativeTextScreen>())
            {
                yield return new WaitForEndOfFrame();
            }

            DoPlayerIn();
        }

        public CellPosition GetSpawnPosition()
        {
            // The spawn cell is one cell to the right, so an obstacle at (5,3) gives (6,3).
            return new CellPosition(_mapObstacle.Position.X + 1, _mapObstacle.Position.Y);
        }

        private void Show(bool toElevator, CellPosition correctInitalPos, Action finishCallback)
        {
            _active = true;
            _finishCallback = finishCallback;
            _correctInitialPosition = correctInitalPos;
            // The sort order is saved before anything can change it, so the exit can restore it.
            _originalSortOrder = spRenderer.sortingOrder;

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.OpenTheDoor);

            if (toElevator)
            {
                liftAnimator.Play();
                floorAnimator.Play();

                // For entry, the next step waits until the lift opening animation ends.
                liftAnimator.OnAnimationEnded += ProcessEntryElevatorOpened;
            }
            else
            {
                var player = _creatures.Player;

                // For exit, the player's view is hidden and the player is placed one cell above
                // its own cell at z = -0.1 to come out from there; then fog and minimap are
                // refreshed.
                _creatures.Player.Creature3dView.gameObject.SetActive(false);
                liftAnimator.Play();
                floorAnimator.Play();
                liftAnimator.OnAnimationEnded += ProcessExitElevatorOpened;
                spRenderer.sortingOrder = SortingOrderDuringInteraction;

                var playerPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position.X, player.CreatureData.Position.Y + 1);
                playerPosition.z = -0.1f;
                player.transform.position = playerPosition;
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities,
                    _mapGrid, _fireController, _visibilities, false);
            }
        }

        private IEnumerator ProcessShowPlayer(float delay, bool show)
        {
            yield return new WaitForSeconds(delay);
            _creatures.Player.Creature3dView.gameObject.SetActive(show);
        }

        public void Hide()
        {
            _active = false;
        }

        private IEnumerator ProcessMoveToElevator()
        {
            float time = 0;
            var player = _creatures.Player;

            // The elevator spot is one cell above the target cell, and the player is first moved
            // there from its current cell only if the two cells differ.
            Vector3 elevatorPosition = _mapRenderer.GetCreatureWorldPos(_correctInitialPosition.X, _correctInitialPosition.Y + 1);
            Vector3 playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);
            Vector3 playerInitialPosition = _mapRenderer.GetCreatureWorldPos(_correctInitialPosition);

            if (!_correctInitialPosition.Equals(player.CreatureData.Position))
            {
                time = 0;
                while (time < movePlayerDuration)
                {
                    // The curve is sampled at the elapsed seconds each frame; after the loop the
                    // position is set to the end point, so it lands exactly even if the last frame
                    // overshoots.
                    var svalau = movePlayerCurve.Evaluate(time);
                    player.transform.position =
                        Vector3.Slerp(playerOrigPosition, playerInitialPosition, svalau);

                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }

                player.transform.position = playerInitialPosition;
            }

            spRenderer.sortingOrder = SortingOrderDuringInteraction;
            
            time = 0;
            while (time < movePlayerDuration)
            {
                var svalau = movePlayerCurve.Evaluate(time);
                player.transform.position =
                    Vector3.Lerp(playerInitialPosition, elevatorPosition, svalau);

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }

            player.transform.position = elevatorPosition;


            // Reversing and then playing runs the open animation backwards to close the doors; the
            // player's view is hidden 0.13 s in, while they are closing.
            liftAnimator.Reverse();
            liftAnimator.Play();
            floorAnimator.Reverse();
            floorAnimator.Play();
            StartCoroutine(ProcessShowPlayer(0.13f, false));

            liftAnimator.OnAnimationEnded += ProcessEntryElevatorClosed;
        }

        private IEnumerator ProcessExitFromElevator()
        {
            float time = 0;
            var player = _creatures.Player;

            Vector3 elevatorPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position.X, player.CreatureData.Position.Y + 1);
            Vector3 playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);

            // The player starts at the elevator spot with its view turned on at once, then pauses
            // 0.25 s before walking out.
            player.transform.position = elevatorPosition;
            player.gameObject.SetActive(true);
            yield return ProcessShowPlayer(0, true);
            yield return new WaitForSeconds(0.25f);

            time = 0;
            while (time < movePlayerDuration)
            {
                var svalau = movePlayerCurve.Evaluate(time);
                player.transform.position =
                    Vector3.Lerp(elevatorPosition, playerOrigPosition, svalau);

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }

            player.transform.position = playerOrigPosition;
            spRenderer.sortingOrder = _originalSortOrder;


            liftAnimator.Reverse();
            liftAnimator.Play();
            floorAnimator.Reverse();
            floorAnimator.Play();

            liftAnimator.OnAnimationEnded += ProcessExitElevatorClosed;
        }

        private void ProcessExitElevatorClosed()
        {
            // Each handler removes itself first so a later animation end cannot call it again;
            // Hide then clears the active flag.
            liftAnimator.OnAnimationEnded -= ProcessExitElevatorClosed;
            _finishCallback();
            Hide();
        }

        private void ProcessExitElevatorOpened()
        {
            liftAnimator.OnAnimationEnded -= ProcessExitElevatorOpened;
            StartCoroutine(ProcessExitFromElevator());
        }

        private void ProcessEntryElevatorClosed()
        {
            liftAnimator.OnAnimationEnded -= ProcessEntryElevatorClosed;
            _finishCallback();
            Hide();
        }

        private void ProcessEntryElevatorOpened()
        {
            liftAnimator.OnAnimationEnded -= ProcessEntryElevatorOpened;
            StartCoroutine(ProcessMoveToElevator());
        }
    }
}
