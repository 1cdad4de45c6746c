/*
 * Moves the player onto or off a ladder between floors with curve-driven animations. Entering goes
 * through DoInteraction, then the optional use condition and each LadderCondition in list order,
 * then DoPlayerIn, Show and the ProcessMoveToLadder coroutine, whose callback raises FinishRaid
 * with the saved To address. Leaving goes through DoPlayerOut, a wait for assets, Show and
 * ProcessExitFromLadder, whose callback is OnFinished. Show stores the callback and target cell in
 * fields that the coroutines read later, so a second Show before a coroutine ends replaces them.
 * IsFromBottomToUp picks the sprite, the start and end cells and the facing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class InterfloorLadder : MapObstacleComponent
    {
        /// <summary>
        /// Optional extra gate set from outside. When it is set and returns false, DoInteraction
        /// quits silently, before any LadderCondition runs.
        /// </summary>
        private Func<bool> _useCondition;
        
        /// <summary>
        /// Health whose changes re-run RefreshVisual. It is subscribed in Initialize and
        /// unsubscribed in OnMapObstacleDestroyed.
        /// </summary>
        [SerializeField]
        private ObstacleHealth _targetHealth;

        [SerializeField]
        private Sprite _entrySprite;
        
        [SerializeField]
        private Sprite _exitSprite;
        
        /// <summary>
        /// Checked in order in DoInteraction; the first one that refuses gets FailAction, and the
        /// climb stops there.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<LadderCondition> _conditions;
        
        /// <summary>
        /// Drives every move. The time of its last key is the length of each walk, and its value is
        /// the interpolation fraction, so it must have at least one key.
        /// </summary>
        public AnimationCurve movePlayerCurve;
        
        [Inject]
        private readonly Factions _factions;
        
        [Inject]
        private readonly StoryTriggers _storyTriggers;
        
        [Inject]
        private readonly Stations _stations;
        
        [Inject]
        private readonly RaidMetadata _raidMetadata;
        
        [Inject]
        private readonly TurnMetadata _turnMetadata;
        
        [Inject]
        private readonly GameCamera _gameCamera;
        
        [Inject]
        private readonly Creatures _creatures;
        
        [Inject]
        private readonly MapObstacles _mapObstacles;
                
        [Inject]
        private readonly MapController _mapController;
        
        [Inject]
        private readonly MapRenderer _mapRenderer;
        
        [Inject]
        private readonly ItemsOnFloor _itemsOnFloor;
        
        [Inject]
        private readonly Visibilities _visibilities;
        
        [Inject]
        private readonly MapGrid _mapGrid;
        
        [Inject]
        private readonly FireController _fireController;
        
        [Inject]
        private readonly MapEntities _mapEntities;

        /// <summary>
        /// Raised by the finish callback of DoPlayerIn with TransitionType.Ladders and To.
        /// </summary>
        public event Action<TransitionType, LocationAddress> FinishRaid = (a, b) => { };

        /// <summary>
        /// Passed as the finish callback of the exit walk; DoPlayerOut adds a handler to it that
        /// unlocks controls and resets the camera.
        /// </summary>
        public event Action OnFinished = () => { };

        private event Action _finishCallback;

        [Save]
        public bool IsFromBottomToUp { get; set; }

        [Save]
        public LocationAddress From { get; set; }

        [Save]
        public LocationAddress To { get; set; }

        private bool _active;
        
        private bool _interactionForbiden;
        
        /// <summary>
        /// Cell the player must stand on before climbing; set by Show and read by
        /// ProcessMoveToLadder.
        /// </summary>
        private CellPosition _correctInitialPosition;

        public void DoPlayerIn()
        {
            // Controls are locked before the walk starts; the callback on this path only raises
            // FinishRaid.
            _turnMetadata.ForceLockControls();
            Show(true, GetLadderStartPosition(), delegate
            {
                FinishRaid(TransitionType.Ladders, To);
            });
        }

        public void DoPlayerOut()
        {
            StartCoroutine(ProcessPlayerOut());
        }

        private IEnumerator ProcessPlayerOut()
        {
            // The camera mode is switched first. The loop then waits one frame at a time until
            // DungeonGameMode reports all assets loaded, so the exit walk does not start before
            // that.
            _gameCamera.SetCameraMode(CameraMode.ObstacleInteraction);
            do
            {
                yield return new WaitForEndOfFrame();
            }
            while (!SingletonMonoBehaviour<DungeonGameMode>.Instance.IsAllAssetsLoaded());
            
            _turnMetadata.ForceLockControls();
            // The handler is added before Show, so the OnFinished value passed below already
            // includes the unlock and the camera reset.
            OnFinished += () =>
            {
                _turnMetadata.ForceLockControls(false);
                _gameCamera.SetCameraMode(CameraMode.None);
            };
            Show(false, GetLadderEndPosition(), OnFinished);
        }

        public void SetUseCondition(Func<bool> func)
        {
            _useCondition = func;
        }

        public void ResetUseCondition()
        {
            _useCondition = null;
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _targetHealth.OnValueChanged += OnHealthChanged;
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

        /// <summary>
        /// Uses the entry sprite for bottom-to-up ladders and the exit sprite otherwise, also
        /// storing it as DefaultSprite. It sets the renderer's local y to -0.01 or -0.04 while
        /// keeping x and z.
        /// </summary>
        public override void RefreshVisual()
        {
            var prevPos = _mapObstacle.Renderer.transform.localPosition;
            
            if (IsFromBottomToUp)
            {
                _mapObstacle.Renderer.sprite = _entrySprite;
                _mapObstacle.DefaultSprite = _entrySprite;
                _mapObstacle.Renderer.transform.localPosition = new Vector3(prevPos.x, -0.01f, prevPos.z);
                return;
            }

            _mapObstacle.Renderer.sprite = _exitSprite;
            _mapObstacle.DefaultSprite = _exitSprite;
            _mapObstacle.Renderer.transform.localPosition = new Vector3(prevPos.x, -0.04f, prevPos.z);
        }

        public override void DoInteraction()
        {
            base.DoInteraction();
            // A null _useCondition means there is no extra gate.
            if (_useCondition != null && !_useCondition.Invoke())
            {
                return;
            }
            foreach (var condition in _conditions)
            {
                if (!condition.CanInteractLadder(_storyTriggers, _factions, _stations, _raidMetadata))
                {
                    condition.FailAction();
                    return;
                }
            }
            DoPlayerIn();
        }

        /// <summary>
        /// Cell where the climb ends and the exit walk starts. With the obstacle at (4,10),
        /// bottom-to-up gives (4,10); otherwise the result is (4,11).
        /// </summary>
        private CellPosition GetLadderEndPosition()
        {
            if (IsFromBottomToUp)
            {
                return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y);
            }

            return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y + 1);
        }

        /// <summary>
        /// Cell the player walks to before climbing, on the opposite side from the end cell. With
        /// the obstacle at (4,10), bottom-to-up gives (4,12), so the climb runs from y 12 to y 10;
        /// otherwise it gives (4,9), and the climb goes to (4,11).
        /// </summary>
        public CellPosition GetLadderStartPosition()
        {
            if (IsFromBottomToUp)
            {
                return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y + 2);
            }

            return new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y - 1);
        }
        
        /// <summary>
        /// Stores the callback and the target cell for the coroutines. For the exit, the player is
        /// first placed at the end cell's world position, and fog and minimap are refreshed before
        /// the walk out begins.
        /// </summary>
        private void Show(bool toLadder, CellPosition correctInitalPos, Action finishCallback)
        {
            _active = true;
            _finishCallback = finishCallback;
            _correctInitialPosition = correctInitalPos;
            if (toLadder)
            {
                StartCoroutine(ProcessMoveToLadder());
            }
            else
            {
                _creatures.Player.transform.position = _mapRenderer.GetCreatureWorldPos(GetLadderEndPosition());
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities, false);
                StartCoroutine(ProcessExitFromLadder());
            }
        }

        public void Hide()
        {
            _active = false;
        }

        /// <summary>
        /// Runs in two phases, each lasting the curve duration. If the player is not already on the
        /// start cell, it slerps the player there and snaps to the exact position. It then records
        /// the start cell as the player's cell, faces along y and lerps to the end cell. After a
        /// 0.15 s pause, the stored callback runs and Hide clears the active flag.
        /// </summary>
        private IEnumerator ProcessMoveToLadder()
        {
            float time = 0f;
            var player = _creatures.Player;
            var endPosition = _mapRenderer.GetCreatureWorldPos(GetLadderEndPosition());
            var playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);
            var playerInitialPosition = _mapRenderer.GetCreatureWorldPos(_correctInitialPosition);
            // The duration equals the last key's time. The loop adds Time.deltaTime after each
            // frame, so the last step can overshoot, and the position is snapped afterwards.
            var movePlayerDuration = movePlayerCurve[movePlayerCurve.length - 1].time;
            if (!_correctInitialPosition.Equals(player.CreatureData.Position))
            {
                time = 0f;
                player.Creature3dView.PlayAnimation(AnimationType.Walk);
                player.Creature3dView.UpdateDirection(player.CreatureData.Position.CalcDirection(_correctInitialPosition));
                while (time < movePlayerDuration)
                {
                    var curveProgress = movePlayerCurve.Evaluate(time);
                    player.transform.position = Vector3.Slerp(playerOrigPosition, playerInitialPosition, curveProgress);

                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }
                player.transform.position = playerInitialPosition;
            }
            
            time = 0f;
            CreatureSystem.UpdatePosition(_mapRenderer, _creatures.Player, _correctInitialPosition);
            // Facing matches the climb: bottom-to-up moves toward lower y, so dir is -1; otherwise
            // it is +1.
            var dir = IsFromBottomToUp ? -1 : 1;
            player.Creature3dView.PlayAnimation(AnimationType.Walk);
            player.Creature3dView.UpdateDirection(_correctInitialPosition.CalcDirection(new CellPosition(
                _correctInitialPosition.X, _correctInitialPosition.Y + dir)));
            while (time < movePlayerDuration)
            {
                var curveProgress = movePlayerCurve.Evaluate(time);
                player.transform.position = Vector3.Lerp(playerInitialPosition, endPosition, curveProgress);

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
            
            player.transform.position = endPosition;
            player.Creature3dView.PlayAnimation(AnimationType.Idle);

            yield return new WaitForSeconds(0.15f);
            _finishCallback();
            Hide();
        }

        /// <summary>
        /// Walks the player from the end cell back to the world position of the player's own
        /// recorded cell, which this coroutine does not change. The ladder-side z is set to -0.6,
        /// the player is activated and turned one cell along y, and after a 0.25 s pause the
        /// curve-driven lerp runs. The callback and Hide come last.
        /// </summary>
        private IEnumerator ProcessExitFromLadder()
        {
            var player = _creatures.Player;
            // Opposite sign to ProcessMoveToLadder: bottom-to-up faces toward higher y.
            var dir = IsFromBottomToUp ? 1 : -1;
            var elevatorPosition = _mapRenderer.GetCreatureWorldPos(GetLadderEndPosition());
            var playerOrigPosition = _mapRenderer.GetCreatureWorldPos(player.CreatureData.Position);
            elevatorPosition.z = -0.6f;
            yield return new WaitForEndOfFrame();
            player.transform.position = elevatorPosition;
            player.gameObject.SetActive(true);
            player.ChangeDirection(new CellPosition(player.CreatureData.Position.X, player.CreatureData.Position.Y + dir), true, true, false);
            player.Creature3dView.PlayAnimation(AnimationType.Walk);
            
            yield return new WaitForSeconds(0.25f);
            
            float time = 0f;
            var movePlayerDuration = movePlayerCurve[movePlayerCurve.length - 1].time;
            while (time < movePlayerDuration)
            {
                var curveProgress = movePlayerCurve.Evaluate(time);
                player.transform.position = Vector3.Lerp(elevatorPosition, playerOrigPosition, curveProgress);

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
            player.transform.position = playerOrigPosition;
            player.Creature3dView.PlayAnimation(AnimationType.Idle);
            
            _finishCallback();
            Hide();
        }
    }
}
