/*
 * Elevator or portal obstacle that animates the player entering or leaving and then reports
 * completion. Entering locks controls, opens the lift, walks the player onto the spawn cell and
 * into the lift, closes the lift and then runs the stored callback. That callback raises
 * FinishRaid. Leaving waits for all assets to load, opens the lift, walks the player out and
 * closes it, then raises OnFinished. Animator end events chain these steps, and each handler
 * unsubscribes itself. A working portal calls the next step directly. Interaction is gated by
 * breakage, by who occupies the spawn cell, by an optional use condition and by the configured
 * ElevatorConditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class InteractElevator : MapObstacleComponent
    {
        public enum ElevatorState
        {
            Working,
            Broken
        }

        [SerializeField]
        private ObstacleHealth _targetHealth;

        [SerializeField]
        private List<ElevatorCondition> _conditions;

        [SerializeField]
        private Sprite _brokenSprite;

        [SerializeField]
        private bool _isPortal;

        [SerializeField]
        private bool _isOneWay;

        public SpriteRenderer spRenderer;

        public FrameAnimator liftAnimator;

        public FrameAnimator floorAnimator;

        public float movePlayerDuration;

        public AnimationCurve movePlayerCurve;

        public int SortingOrderDuringInteraction;

        private bool _active;

        /// <summary>
        /// Set through ToggleForbidInteraction, this makes IsBroken true whatever the saved state
        /// is.
        /// </summary>
        private bool _interactionForbiden;

        /// <summary>
        /// This is the cell the player walks to before stepping into the lift. Show stores it, and
        /// the exit path passes CellPosition.Zero.
        /// </summary>
        private CellPosition _correctInitialPosition;

        /// <summary>
        /// The sort order captured in Show is restored at the end of the exit walk.
        /// </summary>
        private int _originalSortOrder;

        /// <summary>
        /// This records the last state drawn, so RefreshVisualByState touches the animators and
        /// sprite only when the saved state differs or a redraw is forced.
        /// </summary>
        private ElevatorState _displayingElevatorState;

        /// <summary>
        /// Optional extra gate for DoInteraction; null means no check is made.
        /// </summary>
        private Func<bool> _useCondition;

        [Save]
        public int ElevatorIndex { get; set; }

        [Save]
        private ElevatorState _elevatorState;

        /// <summary>
        /// This is set when the player exits through this elevator, and from then on each entry
        /// reverses both animators before opening.
        /// </summary>
        private bool _needReverseNextTime;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly TurnMetadata _turnMetadata;

        [Inject(false)]
        private readonly LocationMetadata _locationMetadata;

        [Inject(false)]
        private readonly GameCamera _gameCamera;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly StoryTriggers _storyTriggers;

        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [Inject(false)]
        private readonly MapController _mapController;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly Missions _missions;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly Visibilities _visibilities;

        [Inject(false)]
        private readonly FireController _fireController;

        [Inject(false)]
        private readonly MapEntities _mapEntities;

        /// <summary>
        /// The stored callback runs when the closing step ends; Show sets it.
        /// </summary>
        private event Action _finishCallback;

        public event Action<TransitionType, LocationAddress> FinishRaid = delegate
        {
        };

        public event Action OnFinished = delegate
        {
        };

        public bool IsBroken => _interactionForbiden || _elevatorState == ElevatorState.Broken;

        public bool IsPortal => _isPortal;

        public bool IsOneWay => _isOneWay;

        private void Start()
        {
            // The renderer's sprite at Start becomes the Working sprite that RefreshVisualByState
            // restores.
            _mapObstacle.DefaultSprite = spRenderer.sprite;
        }

        public void DoPlayerIn(string locationUniqueId)
        {
            // Controls stay locked through the whole entry, and the only unlock in this class is
            // the exit path's OnFinished handler.
            _turnMetadata.ForceLockControls(val: true);
            if (_needReverseNextTime)
            {
                liftAnimator.Reverse();
                floorAnimator.Reverse();
            }
            Show(toElevator: true, GetSpawnPosition(), delegate
            {
                // This reports a lift transition to the given location with this elevator's index.
                FinishRaid(TransitionType.Lifts, new LocationAddress(locationUniqueId, ElevatorIndex));
            });
        }

        public void DoPlayerInEvacuation()
        {
            _turnMetadata.ForceLockControls(val: true);
            if (_needReverseNextTime)
            {
                liftAnimator.Reverse();
                floorAnimator.Reverse();
            }
            Show(toElevator: true, GetSpawnPosition(), delegate
            {
                // Evacuation reports TransitionType.None with an empty location id and index 0.
                FinishRaid(TransitionType.None, new LocationAddress(string.Empty, 0));
            });
        }

        public void DoPlayerOut()
        {
            StartCoroutine(ProcessPlayerOut());
        }

        public bool IsElevatorGoesDown()
        {
            // An empty lift chain returns true. Otherwise the result is true only when the chain's
            // first location has the current location's CustomID.
            List<GameLocation> locationsChain = _raidMetadata.World.GetLocationsChain(TransitionType.Lifts, ElevatorIndex);
            if (locationsChain.Count == 0)
            {
                return true;
            }
            string currentCustomId = _raidMetadata.World.GetLocation(_locationMetadata.LocationUniqueId).CustomID;
            return locationsChain[0].CustomID.Equals(currentCustomId);
        }

        public void SetUseCondition(Func<bool> func)
        {
            _useCondition = func;
        }

        public void ResetUseCondition()
        {
            _useCondition = null;
        }

        private IEnumerator ProcessPlayerOut()
        {
            _gameCamera.SetCameraMode(CameraMode.ObstacleInteraction);
            // The do-while always waits at least one frame, even if all assets are already loaded.
            do
            {
                yield return new WaitForEndOfFrame();
            }
            while (!SingletonMonoBehaviour<DungeonGameMode>.Instance.IsAllAssetsLoaded());
            _turnMetadata.ForceLockControls(val: true);
            _needReverseNextTime = true;
            // The handler unlocks controls and resets the camera once the exit finishes.
            // OnFinished is read after the handler is added, so the callback passed to Show
            // includes it.
            OnFinished += delegate
            {
                _turnMetadata.ForceLockControls(val: false);
                _gameCamera.SetCameraMode(CameraMode.None);
            };
            Show(toElevator: false, CellPosition.Zero, OnFinished);
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // A health change triggers RefreshVisual, and the handler is removed again in
            // OnMapObstacleDestroyed.
            _targetHealth.OnValueChanged += OnHealthChanged;
            mapObstacle.IgnoreVisibilitySystem = true;
            // The redraw is forced because _displayingElevatorState starts equal to the default
            // Working state, so the state check alone would skip the first draw.
            RefreshVisualByState(ignoreDisplayingState: true);
        }

        public override void RefreshVisual()
        {
            base.RefreshVisual();
            RefreshVisualByState();
        }

        private void RefreshVisualByState(bool ignoreDisplayingState = false)
        {
            if (_displayingElevatorState != _elevatorState || ignoreDisplayingState)
            {
                switch (_elevatorState)
                {
                    case ElevatorState.Working:
                        // A working portal plays its lift animation, while a working elevator
                        // keeps it stopped; a broken one of either kind shows _brokenSprite.
                        if (_isPortal)
                        {
                            liftAnimator.Play();
                        }
                        else
                        {
                            liftAnimator.Stop();
                        }
                        spRenderer.sprite = _mapObstacle.DefaultSprite;
                        break;
                    case ElevatorState.Broken:
                        liftAnimator.Stop();
                        spRenderer.sprite = _brokenSprite;
                        break;
                }
            }
            _displayingElevatorState = _elevatorState;
        }

        public void ToggleForbidInteraction(bool isBlocked)
        {
            _interactionForbiden = isBlocked;
        }

        public void SetState(ElevatorState elevatorState)
        {
            _elevatorState = elevatorState;
            RefreshVisual();
        }

        public void InitAfterIndexSet()
        {
            RefreshVisual();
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
            if (IsBroken)
            {
                return;
            }
            // The spawn cell is the obstacle's own cell, and any creature other than the player
            // standing there blocks use.
            Creature creature = _creatures.GetCreature(GetSpawnPosition().X, GetSpawnPosition().Y);
            if (creature != null && !(creature is Player))
            {
                return;
            }
            if (_useCondition != null && !_useCondition())
            {
                return;
            }
            // The base interaction runs before the ElevatorConditions, so it happens even when a
            // condition then fails.
            base.DoInteraction();
            // The first failing condition runs its FailAction and ends the interaction.
            // SuccessAction runs on every condition only if all of them pass.
            foreach (ElevatorCondition condition in _conditions)
            {
                if (!condition.CanInteractElevator())
                {
                    condition.FailAction();
                    return;
                }
            }
            foreach (ElevatorCondition condition2 in _conditions)
            {
                condition2.SuccessAction();
            }
            UI.Chain<ElevatorWindow>().Invoke(delegate(ElevatorWindow v)
            {
                v.Configure(this, _mapObstacle.GetComponent<ObstacleHealth>());
            })
                .Show().SetBackOnBackgroundClick(on: true);
        }

        public CellPosition GetSpawnPosition()
        {
            return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y);
        }

        private void Show(bool toElevator, CellPosition correctInitialPos, Action finishCallback)
        {
            _active = true;
            _finishCallback = finishCallback;
            _correctInitialPosition = correctInitialPos;
            // The original sort order is saved before the exit path or the walk-in raises it to
            // SortingOrderDuringInteraction.
            _originalSortOrder = spRenderer.sortingOrder;
            if (_isPortal)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(toElevator ? SingletonMonoBehaviour<SoundsStorage>.Instance.PortalIn : SingletonMonoBehaviour<SoundsStorage>.Instance.PortalOut);
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.OpenTheDoor);
            }
            if (toElevator)
            {
                // A non-Working elevator skips the opening animation and goes straight to the
                // walk-in.
                if (_elevatorState != ElevatorState.Working)
                {
                    ProcessEntryElevatorOpened();
                    return;
                }
                liftAnimator.Play();
                floorAnimator.Play();
                // The walk-in starts when the lift animation ends. A portal calls it at once, and
                // because the handler unsubscribes itself it still runs only once.
                liftAnimator.OnAnimationEnded += ProcessEntryElevatorOpened;
                if (_isPortal)
                {
                    ProcessEntryElevatorOpened();
                }
            }
            else
            {
                if (_elevatorState != ElevatorState.Working)
                {
                    // A non-Working elevator starts the walk-out without opening.
                    ProcessExitElevatorOpened();
                }
                else
                {
                    liftAnimator.Play();
                    floorAnimator.Play();
                    liftAnimator.OnAnimationEnded += ProcessExitElevatorOpened;
                    if (_isPortal)
                    {
                        ProcessExitElevatorOpened();
                    }
                }
                spRenderer.sortingOrder = SortingOrderDuringInteraction;
                Player player = _creatures.Player;
                // The player is placed one cell up in Y, at the lift position, with z -0.1 before
                // the walk-out starts.
                Vector3 creatureWorldPos = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position.X, player.CreatureData.Position.Y + 1);
                creatureWorldPos.z = -0.1f;
                player.transform.position = creatureWorldPos;
                _creatures.Player.Creature3dView.transform.localPosition = new Vector3(0f, 0f, base.transform.position.z + 2f);
                // Fog and minimap are refreshed after the player has been moved into the lift.
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities, false);
            }
        }

        public void Hide()
        {
            _active = false;
        }

        private IEnumerator ProcessMoveToElevator()
        {
            // The walk-in waits until no NarrativeTextScreen is showing.
            while (UI.IsShowing<NarrativeTextScreen>())
            {
                yield return new WaitForEndOfFrame();
            }
            float time = 0f;
            Player player = _creatures.Player;
            Vector3 elevatorPosition = _mapRenderer.GetCreatureWorldPos(_correctInitialPosition.X, _correctInitialPosition.Y + 1);
            Vector3 playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);
            Vector3 playerInitialPosition = _mapRenderer.GetCreatureWorldPos(_correctInitialPosition);
            player.Creature3dView.transform.localPosition = new Vector3(0f, 0f, transform.position.z + 2f);
            // The first leg runs only when the player is not already on the target cell, and it
            // Slerps from the player's cell position to that cell.
            if (!_correctInitialPosition.Equals(player.CreatureData.Position))
            {
                time = 0f;
                player.Creature3dView.PlayAnimation(AnimationType.Walk, force: false);
                player.Creature3dView.UpdateDirection(player.CreatureData.Position.CalcDirection(_correctInitialPosition), silent: false);
                while (time < movePlayerDuration)
                {
                    // The curve is evaluated at elapsed seconds, not at a 0..1 fraction. For
                    // example, with movePlayerDuration 0.5, curve keys past 0.5 are never reached.
                    float t = movePlayerCurve.Evaluate(time);
                    player.transform.position = Vector3.Slerp(playerOrigPosition, playerInitialPosition, t);
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }
                // The position snaps to the exact end, since the last frame of the loop can stop
                // short.
                player.transform.position = playerInitialPosition;
            }
            spRenderer.sortingOrder = SortingOrderDuringInteraction;
            time = 0f;
            // The player's grid position is set to the obstacle cell before the second leg moves
            // the model visually toward Y+1.
            CreatureSystem.UpdatePosition(_mapRenderer, _creatures.Player, _mapObstacle.Position);
            player.Creature3dView.PlayAnimation(AnimationType.Walk, force: false);
            player.Creature3dView.UpdateDirection(_correctInitialPosition.CalcDirection(new CellPosition(_correctInitialPosition.X, _correctInitialPosition.Y + 1)), silent: false);
            while (time < movePlayerDuration)
            {
                float t2 = movePlayerCurve.Evaluate(time);
                player.transform.position = Vector3.Lerp(playerInitialPosition, elevatorPosition, t2);
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
            player.transform.position = elevatorPosition;
            player.Creature3dView.PlayAnimation(AnimationType.Idle, force: false);
            // Both animators are reversed and replayed to close the lift, and the entry finishes
            // when the lift animation ends.
            liftAnimator.Reverse();
            liftAnimator.Play();
            floorAnimator.Reverse();
            floorAnimator.Play();
            liftAnimator.OnAnimationEnded += ProcessEntryElevatorClosed;
            // A portal does not wait here. It removes the entry handler and calls the exit close
            // handler directly, which runs the callback, refreshes visuals and hides.
            if (_isPortal)
            {
                liftAnimator.OnAnimationEnded -= ProcessEntryElevatorClosed;
                ProcessExitElevatorClosed();
            }
        }

        private IEnumerator ProcessExitFromElevator()
        {
            float time = 0f;
            Player player = _creatures.Player;
            Vector3 elevatorPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position.X, player.CreatureData.Position.Y + 1);
            Vector3 playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);
            // The player starts at the lift position, Y+1 with z -0.6, and is reactivated before
            // walking toward Y-1.
            elevatorPosition.z = -0.6f;
            player.transform.position = elevatorPosition;
            player.gameObject.SetActive(value: true);
            player.Creature3dView.PlayAnimation(AnimationType.Walk, force: false);
            player.Creature3dView.UpdateDirection(player.CreatureData.Position.CalcDirection(new CellPosition(player.CreatureData.Position.X, player.CreatureData.Position.Y - 1)), silent: false);
            // There is a quarter-second pause before the walk out begins.
            yield return new WaitForSeconds(0.25f);
            time = 0f;
            while (time < movePlayerDuration)
            {
                float t = movePlayerCurve.Evaluate(time);
                player.transform.position = Vector3.Lerp(elevatorPosition, playerOrigPosition, t);
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
            player.transform.position = playerOrigPosition;
            player.Creature3dView.PlayAnimation(AnimationType.Idle, force: false);
            // The 3D view's depth offset set during the interaction is cleared.
            player.Creature3dView.transform.localPosition = new Vector3(0f, 0f, 0f);
            spRenderer.sortingOrder = _originalSortOrder;
            // A non-Working elevator finishes without playing the closing animation.
            if (_elevatorState != ElevatorState.Working)
            {
                ProcessExitElevatorClosed();
                yield break;
            }
            liftAnimator.Reverse();
            liftAnimator.Play();
            floorAnimator.Reverse();
            floorAnimator.Play();
            liftAnimator.OnAnimationEnded += ProcessExitElevatorClosed;
            if (_isPortal)
            {
                ProcessExitElevatorClosed();
            }
        }

        private void ProcessExitElevatorClosed()
        {
            // Each handler unsubscribes itself first, so an animator end event triggers it once
            // and a direct call leaves no stale subscription.
            liftAnimator.OnAnimationEnded -= ProcessExitElevatorClosed;
            _finishCallback();
            RefreshVisual();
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
            // Unlike the exit close, the entry close does not refresh visuals before hiding.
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
