/*
 * Plays the shuttle arrival cutscene at the start of a raid and then raises FinishRaid with the
 * spaceship connection leading away from the current location. Initialize switches obstacle
 * visibility mode, starts the Process coroutine and subscribes to the skip button. Process runs
 * the cutscene in order: it shows the arrival screen, waits for assets, picks a skin, locks
 * controls, reveals the level, flies the shuttle with the camera following, plays the landing,
 * optionally walks the player out and then calls ProcessEnd. Skipping and normal completion both
 * unsubscribe from the skip button before ProcessEnd, so FinishRaid is raised by one path only.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class ShuttleArrivalCutscene : MapObstacleComponent
    {
        /// <summary>
        /// The curve's value is the lerp factor from start to destination, and its last key's time
        /// sets the flight duration.
        /// </summary>
        public AnimationCurve travelCurve;
        
        /// <summary>
        /// Applied per frame as the fraction of the remaining camera gap to close, not as a
        /// per-second speed.
        /// </summary>
        public float camLerpSpeed = 0.75f;

        public ShuttleCutsceneSkin DefaultSkin;
        public ShuttleCutsceneSkin PirateSkin;

        public bool showPlayerMoveOut = true;

        public Transform playerSpawnPoint;
        public Transform playerMovePoint;
        public float playerMoveDuration;

        public int animFramerate = 10;
        /// <summary>
        /// The destination cell is the obstacle's cell offset by this many cells in Y.
        /// </summary>
        public int destCellsDeltaY = 72;
        public int cameraZoom = 100;

        public AudioClip flyClip;
        public AudioClip landingClip;
        public AudioSource shuttleAudioSource;

        [Inject(false)]
        private readonly Missions _missions;

        [Inject(false)] 
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly GameCamera _gameCamera;
        
        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        
        [Inject(false)]
        private readonly MapController _mapController;

        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [Inject(false)]
        private readonly TurnMetadata _turnMetadata;

        [Inject(false)]
        private readonly LocationMetadata _locationMetadata;

        [Inject(false)]
        private readonly FogOfWar _fogOfWar;

        [Inject(false)]
        private readonly Visibilities _visibilities;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly StoryTriggers _storyTriggers;

        /// <summary>
        /// The empty default lets the event be raised with no subscribers.
        /// </summary>
        public event Action<TransitionType, LocationAddress> FinishRaid = delegate { };

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            VisibilitySystem.SetObstacleVisibilityMode(true, _visibilities, _mapGrid, _mapObstacles, _mapRenderer);
            StartCoroutine(Process());
            // The handler unsubscribes itself, and Process unsubscribes before its own ProcessEnd.
            UI.Get<ShuttleArrivalScreen>().SkipCutsceneButton.OnSkip += CutsceneSkipperOnOnLongSkip;
        }

        private void CutsceneSkipperOnOnLongSkip()
        {
            UI.Get<ShuttleArrivalScreen>().SkipCutsceneButton.OnSkip -= CutsceneSkipperOnOnLongSkip;
            // Stops Process wherever it is, so later steps such as the landing animation and
            // player walk are skipped.
            StopAllCoroutines();
            ProcessEnd();
        }

        private IEnumerator Process()
        {
            UI.Chain<ShuttleArrivalScreen>()
                .HideAll()
                .Show();

            // Polls every frame and needs a DungeonGameMode instance to exist.
            while (!SingletonMonoBehaviour<DungeonGameMode>.Instance.IsAllAssetsLoaded())
            {
                yield return new WaitForEndOfFrame();
            }
            
            ShuttleCutsceneSkin skin;
            // DefaultSkin is hidden in this branch and used in the other, so it must be assigned;
            // PirateSkin may be null.
            if (_storyTriggers.IsPassed("IronBroom_shuttle_stolen") && PirateSkin != null)
            {
                skin = PirateSkin;
                DefaultSkin.Hide();
            }
            else
            {
                skin = DefaultSkin;
                PirateSkin?.Hide();
            }
            skin.gameObject.SetActive(true);

            // Controls stay force-locked for the cutscene; this method does not unlock them.
            _turnMetadata.ForceLockControls(true);
            _mapController.ExploreLevelFull();

            foreach (var door in _mapObstacles.Doors)
            {
                door.RefreshDrawOrder();
            }
            // Fog is disabled after the full level reveal and door draw-order refresh, so the
            // whole map is visible during the flight.
            _fogOfWar.gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();

            // Only procedural missions with a station id adjust lighting; the mission lookup is
            // assumed to succeed. The first obstacle with a global Light2D takes the color and
            // intensity planned for the location whose custom id is "stage1", and the search stops
            // there.
            if (_raidMetadata.RaidType == RaidType.ProcMission && !string.IsNullOrEmpty(_raidMetadata.StationId))
            {
                var mission = _missions.Get(_raidMetadata);
                foreach (var mapObstacle in _mapObstacles.Obstacles)
                {
                    if (mapObstacle.HasComponent<LightMapComp>())
                    {
                        var lightMapComp = mapObstacle.GetComponent<LightMapComp>();
                        if (lightMapComp.light.lightType == UnityEngine.Rendering.Universal.Light2D.LightType.Global)
                        {   
                            var curLoc = mission.WorldStructure.GetLocationByCustomID("stage1");
                            lightMapComp.light.color = mission.LocationPlans[curLoc.UniqueInternalID].GlobalLightColor;
                            lightMapComp.light.intensity = mission.LocationPlans[curLoc.UniqueInternalID].GlobalLightIntensity;
                            break;
                        }
                    }
                }
            }

            var startPos = transform.position;
            var dest = _mapRenderer.ConvertPosToWorld(new CellPosition(_mapObstacle.Position.X, _mapObstacle.Position.Y + destCellsDeltaY), Vector2.zero);
            // Only Y changes, so the shuttle moves along one axis.
            dest.x = startPos.x;
            dest.z = transform.position.z;

            // Play audio
            var audioSource = shuttleAudioSource; 
            // Flight audio loops until the landing clip replaces it.
            audioSource.clip = flyClip;
            audioSource.loop = true;
            audioSource.volume = 0.65f;
            audioSource.Play();

            // Camera into follow mode
            _gameCamera.SetCameraMode(CameraMode.ShuttleFollow);
            _gameCamera.SetZoom(cameraZoom);
            // The camera is placed one unit above the shuttle's renderer at z -2 before the
            // flight.
            _gameCamera.ForcePosition(new Vector3(_mapObstacle.Renderer.transform.position.x, _mapObstacle.Renderer.transform.position.y + 1, -2f));

            // Shuttle flies from parkpoint to map
            var time = 0f;
            // With the last key at 3 seconds, the flight lasts about 3 seconds of frame time.
            var travelDuration = travelCurve[travelCurve.length - 1].time;

            // Each frame moves the camera camLerpSpeed of the way toward the shuttle, so with 0.75
            // the gap shrinks to a quarter per frame. Time advances after the yield, so the first
            // frame samples the curve at 0 and the loop ends without sampling exactly at the
            // duration.
            while (time < travelDuration)
            {
                // Lerp shuttle towards map
                transform.position = Vector3.Lerp(startPos, dest, travelCurve.Evaluate(time));

                // Lerp the camera with the shuttle
                _gameCamera.ForcePosition(Vector3.Lerp(
                    _gameCamera.transform.position,
                    new Vector3(_mapObstacle.Renderer.transform.position.x, _mapObstacle.Renderer.transform.position.y + 1, -2f),
                    camLerpSpeed));

                yield return new WaitForEndOfFrame();

                time += Time.deltaTime;
            }

            // Play shuttle skin during landing
            skin.Play(animFramerate);

            // The landing clip plays once, started along with the skin animation at animFramerate.
            audioSource.clip = landingClip;
            audioSource.loop = false;
            audioSource.volume = 0.65f;
            audioSource.Play();

            // Dwell
            yield return new WaitForSeconds(0.8f);

            // Move pilot from shuttle to position
            if (showPlayerMoveOut)
            {
                // The player is placed at the spawn point, then walks in Y-down facing toward the
                // move point over playerMoveDuration seconds.
                _creatures.Player.transform.position = playerSpawnPoint.transform.position;
                _creatures.Player.Creature3dView.PlayAnimation(AnimationType.Walk);
                _creatures.Player.Creature3dView.UpdateDirection(Direction.Down);
                
                time = 0f;
                // With a duration of zero or less, the loop does not run and the player stays at
                // the spawn point.
                while (time < playerMoveDuration)
                {
                    _creatures.Player.transform.position = Vector3.Lerp(playerSpawnPoint.transform.position, playerMovePoint.transform.position, time / playerMoveDuration);
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }
                 
                _creatures.Player.Creature3dView.PlayAnimation(AnimationType.Idle);
            }

            // A final pause before control passes to ProcessEnd.
            yield return new WaitForSeconds(1f);

            // Unsubscribing first keeps a late skip from calling ProcessEnd a second time.
            UI.Get<ShuttleArrivalScreen>().SkipCutsceneButton.OnSkip -= CutsceneSkipperOnOnLongSkip;
            ProcessEnd();
        }

        private void ProcessEnd()
        {
            // Finds the first spaceship connection touching the current location and raises
            // FinishRaid toward its other end.
            var connectionsMap = _raidMetadata.World.GetConnectionsMap(TransitionType.Spaceships);
            var fromLocationID = _locationMetadata.LocationUniqueId;

            // If no connection matches, FinishRaid is not raised.
            foreach (var locationConnection in connectionsMap.Connections)
            {
                if (locationConnection.From.LocationUniqueId.Equals(fromLocationID))
                {
                    FinishRaid(TransitionType.Spaceships, locationConnection.To);
                    return;
                }

                if (locationConnection.To.LocationUniqueId.Equals(fromLocationID))
                {
                    FinishRaid(TransitionType.Spaceships, locationConnection.From);
                    return;
                }
            }
        }
    }
}
