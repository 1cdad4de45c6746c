/*
 * Runs the space map mode as a scene singleton. Run starts the Initialization coroutine, which
 * picks the starting space object, places the ship and camera, applies results from a finished or
 * abandoned dungeon and queues scenarios. Only after all of that does it set _initialized, so
 * Update begins ticking the space game loop. The mode is left through a mission raid, a station
 * visit or an exit to the main menu; each path saves, prepares shared state as needed and raises
 * OnFinished. The _finished flag guards these paths so only one goes through. Scenarios are queued
 * one per type and run one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace MELLAFEN
{
    [RegisterInState]
    public class SpaceGameMode : SingletonMonoBehaviour<SpaceGameMode>
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw.
        /// </summary>
        public event Action<SpaceModeFinishedData> OnFinished = a => { };
        /// <summary>
        /// Set as the global default render pipeline in Awake.
        /// </summary>
        [SerializeField] private RenderPipelineAsset _renderPipeline;
        public AnimationCurve TravelStartTimescaleCurve;
        public AnimationCurve TravelEndTimescaleCurve;
        public AnimationCurve TravelSpaceObjectFadeCurve;
        public AnimationCurve TravelTargetSpaceObjectFadeCurve;

        public TravelMetadata TravelMetadata => _state.Get<TravelMetadata>();
        public SpaceTime SpaceTime => _state.Get<SpaceTime>();
        [InjectState] private readonly State _state;
        /// <summary>
        /// Holds at most one scenario per concrete type. The head stays in the queue while it runs
        /// and is removed only after it stops.
        /// </summary>
        private Queue<BaseSpacemodeScenario> _scenarioQueue = new Queue<BaseSpacemodeScenario>();
        /// <summary>
        /// Set at the very end of Initialization; until then Update does nothing.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set once a raid, station visit or main-menu exit begins. It stops Update and makes later
        /// start or exit requests return early.
        /// </summary>
        private bool _finished;

        public T Get<T>() where T : class
        {
            return _state.Get<T>();
        }

        /// <summary>
        /// Throws once _initialized is set; the default arguments mean an entry with no dungeon
        /// results and no fallback.
        /// </summary>
        public void Run(bool fallbackFromDungeon = false, DungeonFinishedData dungeonFinishedData = null)
        {
            if (_initialized)
            {
                throw new NotImplementedException("Failed twice initialize one space mode");
            }

            StartCoroutine(Initialization(fallbackFromDungeon, dungeonFinishedData));
        }

        public void Kill()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// The ship is fetched before Remove&lt;Spaceship&gt; so its GameObject can still be
        /// destroyed at the end. Scenarios are released before their container is removed from
        /// state.
        /// </summary>
        public void ReleaseComponents()
        {
            Spaceship spaceShip = _state.Get<Spaceship>();

            _state.Get<Scenarios>()
                .Release();

            _state.Remove<Scenarios>();
            _state.Remove<SpaceObjects>();
            _state.Remove<Spaceship>();
            _state.Remove(this);

            Destroy(spaceShip.gameObject);
        }

        /// <summary>
        /// Compares exact runtime types, so a queued subclass of T does not count.
        /// </summary>
        public bool IsScenarioQueued<T>() where T : class
        {
            return _scenarioQueue.Any(t => t.GetType() == typeof(T));
        }

        /// <summary>
        /// A blocked mission is handed to MissionSystem and the method returns before saving,
        /// changing any state or raising OnFinished. Otherwise the game is saved first, unless
        /// saveGame is false. Then raid metadata, departments, the combat log and the mercenary are
        /// reset for the raid.
        /// </summary>
        private void StartMission(SpaceModeFinishedData data, Mission mission, bool saveGame = true)
        {
            if (mission.IsBlocked)
            {
                MissionSystem.HandleBlockedMission(mission);
                return;
            }

            if (saveGame)
            {
                _state.Get<SaveManager>().SaveGame();
            }

            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            Mercenaries mercenaries = _state.Get<Mercenaries>();
            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            Factions factions = _state.Get<Factions>();
            CombatLog combatLog = _state.Get<CombatLog>();

            raidMetadata.StationId = mission.StationId;
            raidMetadata.IsReversedMission = data.ReversedMission;
            raidMetadata.QMorphosMinLevel = 0;
            raidMetadata.CustomStage = null;

            // Only missions other than Defense, Control and Security take a minimum QMorphos level
            // from the victim faction. For example, MinQmorphosWhenVictims 3 makes the raid start
            // at QMorphosLevel 3, while a Defense mission starts at 0.
            if (mission != null
                && mission.ProcMissionType != ProceduralMissionType.Defense
                && mission.ProcMissionType != ProceduralMissionType.Control
                && mission.ProcMissionType != ProceduralMissionType.Security)
            {
                Faction faction = factions.Get(mission.VictimFactionId);
                raidMetadata.QMorphosMinLevel = faction.Record.MinQmorphosWhenVictims;
            }

            raidMetadata.TurnNumber = 0;
            raidMetadata.QMorphosLevel = raidMetadata.QMorphosMinLevel;
            raidMetadata.QMorphosBaronSpawned = false;
            raidMetadata.IsBaronAllowed = true;

            magnumProgression.ResetDepartmentsForMissionStart();
            magnumProgression.GetDepartment<AutonomousCapsuleDepartment>().MarkItemsForbidEvacuate();
            magnumProgression.GetDepartment<ShuttleCargoDepartment>().MarkItemsForbidEvacuate();

            combatLog.Clear();

            // The chosen mercenary enters the raid with progression on and its death reason
            // cleared. Its inventory items are marked as not evacuable, like the capsule and
            // shuttle cargo above.
            Mercenary merc = mercenaries.Get(data.mercProfileId);
            merc.State = MercenaryState.InRaid;
            merc.EnabledProgression = true;
            merc.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.None;
            ItemInteractionSystem.MarkItemsForbidEvacuate(merc.CreatureData.Inventory);

            // Story missions always use their own bramfatura. Procedural Defense, Control and
            // Security missions use the global defense bramfatura instead.
            if (mission.IsStoryMission == false)
            {
                if (mission.ProcMissionType == ProceduralMissionType.Defense ||
                    mission.ProcMissionType == ProceduralMissionType.Control ||
                    mission.ProcMissionType == ProceduralMissionType.Security)
                {
                    raidMetadata.BramfaturaId = Data.Global.DefenseMissionsBramfaturaId;
                }
                else
                {
                    raidMetadata.BramfaturaId = mission.BramfaturaId;
                }
            }
            else
            {
                raidMetadata.BramfaturaId = mission.BramfaturaId;
            }

            raidMetadata.WinCondition = mission.WinCondition;
            // Procedural parameters on the mission's win condition are reset before the raid
            // starts.
            raidMetadata.WinCondition.ResetProcMissionParameters();
            raidMetadata.RaidType = mission.IsStoryMission ? RaidType.StoryMission : RaidType.ProcMission;
            raidMetadata.World = mission.WorldStructure;
            // The entry location defaults to the world's start location. If that location is
            // "arrival" and the setting skips arrival cutscenes, the next location reached by a
            // Spaceships transition is used instead. If none is found, the start location and the
            // existing transition stay.
            data.locationId = raidMetadata.World.StartLocation.UniqueInternalID;

            if (raidMetadata.World.StartLocation.CustomID == "arrival" && GameSettings.Instance.SkipArrivalCutscenes)
            {
                var location = raidMetadata.World.FindNextLocation(raidMetadata.World.StartLocation.UniqueInternalID, TransitionType.Spaceships);
                if (location != null)
                {
                    data.transitionType = TransitionType.Spaceships;
                    data.locationId = location.UniqueInternalID;
                }
            }

            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                // no transition for the invasion mission!
                data.transitionType = TransitionType.None;
            }

            UnityEngine.Debug.Log($"Start mission, raidMetadata: {raidMetadata}, spacemode finish data: {data}");
            // Raid metadata has already been changed in shared state; subscribers receive only the
            // finish data with merc profile, location and transition.
            OnFinished(data);
        }
    
        /// <summary>
        /// Prepares a station visit much like a mission. It always saves first, uses an empty win
        /// condition, keeps all QMorphos values at zero and turns mercenary progression off.
        /// </summary>
        private void VisitStation(SpaceModeFinishedData data, Station station)
        {
            _state.Get<SaveManager>().SaveGame();

            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            Mercenaries mercenaries = _state.Get<Mercenaries>();
            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            CombatLog combatLog = _state.Get<CombatLog>();

            raidMetadata.StationId = station.Id;
            raidMetadata.RaidType = RaidType.Station;
            raidMetadata.IsReversedMission = false;
            raidMetadata.QMorphosLevel = 0;
            raidMetadata.TurnNumber = 0;
            raidMetadata.QMorphosMinLevel = 0;
            raidMetadata.QMorphosBaronSpawned = false;
            raidMetadata.IsBaronAllowed = true;

            raidMetadata.WinCondition = new MissionWinCondition();
            raidMetadata.WinCondition.InitEmpty();

            raidMetadata.BramfaturaId = station.BramfaturaId;

            magnumProgression.ResetDepartmentsForMissionStart();
            magnumProgression.GetDepartment<AutonomousCapsuleDepartment>().MarkItemsForbidEvacuate();
            magnumProgression.GetDepartment<ShuttleCargoDepartment>().MarkItemsForbidEvacuate();

            combatLog.Clear();

            Mercenary merc = mercenaries.Get(data.mercProfileId);
            merc.State = MercenaryState.InRaid;
            merc.EnabledProgression = false;
            merc.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.None;
            ItemInteractionSystem.MarkItemsForbidEvacuate(merc.CreatureData.Inventory);
            
            // The item factory's stack bonus and durability multipliers are set from this
            // mercenary before the station stash's stacks and durability are fixed.
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(merc.CreatureData.ConsumablesStackBonus);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(merc.CreatureData.WeaponDurabilityMult);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(merc.CreatureData.ArmorDurabilityMult);

            ItemInteractionSystem.FixStacksCount(station.Stash);
            ItemInteractionSystem.FixItemDurability(station.Stash);

            // The station world is loaded from its record's content descriptor as a TextAsset. The
            // arrival skip below follows the same rule as in StartMission.
            raidMetadata.World = GameWorldStructure.LoadWorldStructure(string.Empty, station.Record.ContentDescriptor as TextAsset);
            data.locationId = raidMetadata.World.StartLocation.UniqueInternalID;

            if (raidMetadata.World.StartLocation.CustomID == "arrival" && GameSettings.Instance.SkipArrivalCutscenes)
            {
                var location = raidMetadata.World.FindNextLocation(raidMetadata.World.StartLocation.UniqueInternalID, TransitionType.Spaceships);
                if (location != null)
                {
                    data.transitionType = TransitionType.Spaceships;
                    data.locationId = location.UniqueInternalID;
                }
            }

            Debug.Log($"Visit station, raidMetadata: {raidMetadata}, spacemode finish data: {data}");
            OnFinished(data);
        }

        /// <summary>
        /// Stops running fade coroutines and shows a black fade if none is active. It then waits
        /// for two end-of-frame points before wiring screens and building the scene.
        /// </summary>
        private IEnumerator Initialization(bool fallbackFromDungeon = false, DungeonFinishedData dungeonFinishedData = null)
        {   
            UI.Fade.StopAllCoroutines();
            
            if (UI.Fade.FadeEnabled == false)
                UI.Fade.ShowBlackFade();

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Handlers for starting a raid and for exiting to the menu; OnDestroy removes the
            // ExitToMainMenu handler.
            UI.Get<BriefingScreen>().OnStartRaid += PrepareRaidScreenOnStartRaid;
            UI.Get<EscScreen>().ExitToMainMenu += EscScreenOnExitToMainMenu;

            TravelMetadata travelMetadata = _state.Get<TravelMetadata>();
            Difficulty difficulty = _state.Get<Difficulty>();

            // A starting space object is chosen only when none is stored. It is a random available
            // record when the difficulty preset asks for a random start, and otherwise the global
            // start id.
            if (string.IsNullOrEmpty(travelMetadata.CurrentSpaceObject))
            {
                if (difficulty.Preset.RndStartLocation)
                {
                    List<string> list = (from @record in Data.SpaceObjects.Records
                                         where @record.Available
                                         select @record.Id).ToList();
                    travelMetadata.CurrentSpaceObject = list.GetRandomItem();
                }
                else
                {
                    travelMetadata.CurrentSpaceObject = Data.Global.StartSpaceObjectId;
                }
            }

            _state.Get<SpaceObjects>().FillWithContent(SingletonMonoBehaviour<SpacemapContainer>.Instance.SpaceObjects);
            Spaceship spaceShip = _state.Get<Spaceship>();
            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            // Parenting with worldPositionStays false keeps the ship's local transform values. The
            // floating origin and sun view then follow the ship.
            spaceShip.transform.SetParent(SingletonMonoBehaviour<SpacemapContainer>.Instance.WorldRoot, false);
            SingletonMonoBehaviour<SpacemapContainer>.Instance.FloatingOrigin.SetOrigin(spaceShip.transform);
            SingletonMonoBehaviour<SpacemapContainer>.Instance.SunView.Initialize(spaceShip.transform);
            OrbitRingsSystem.ForceUpdate();
            TravelSystem.MoveSpaceshipOnOrbit(_state.Get<Stations>(), _state.Get<Factions>(), _state.Get<StoryTriggers>(), spaceShip, _state.Get<SpaceObjects>(),
                travelMetadata, travelMetadata.CurrentSpaceObject, true);
            spaceShip.ForceSpaceshipRotation();
            spaceShip.Camera.gameObject.SetActive(true);
            spaceShip.SetDefaultCameraRotation();

            SpaceObject spaceObject = _state.Get<SpaceObjects>().Get(travelMetadata.CurrentSpaceObject);
            // Sets scale per group. A group holding the current object is fully scaled in All
            // mode. In ParentAndTargets mode, only the parent and the current object are full and
            // the group's other objects become inactive. Other modes leave a containing group
            // unchanged, and groups without the current object become inactive.
            foreach (var spaceObjectGroup in SingletonMonoBehaviour<SpacemapContainer>.Instance.SpaceObjectGroups)
            {
                if (spaceObjectGroup.ContainsSpaceObject(spaceObject))
                {
                    if (spaceObjectGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.All)
                    {
                        spaceObjectGroup.SetScaleFull();
                    }
                    else if (spaceObjectGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.ParentAndTargets)
                    {
                        spaceObjectGroup.Parent.SetScaleFull();
                        spaceObject.SetScaleFull();
                        foreach (var spaceObj in spaceObjectGroup.SpaceObjects)
                        {
                            if (spaceObj != spaceObject && spaceObj != spaceObjectGroup.Parent)
                            {
                                spaceObj.SetScaleInactive();
                            }
                        }
                    }
                }
                else
                {
                    spaceObjectGroup.SetScaleInactive();
                }
            }
            TravelSystem.SetInsideBramfatura(travelMetadata, spaceShip, magnumProgression, travelMetadata.IsInBramfatura);
            
            CacheSystem.CacheFactionRelations(_state.Get<FactionCachedData>(), _state.Get<Factions>());
            CacheSystem.CacheStationNeighbours(_state.Get<FactionCachedData>(), _state.Get<Stations>());
            UI.Chain<SpaceHudScreen>().Show(true);
            
            // On return with dungeon results, the results are applied to missions, stations,
            // mercenaries, cargo and the other state passed in. Dungeon saves for this slot are
            // then deleted and the game is saved.
            if (dungeonFinishedData != null)
            {
                MissionSystem.ProcessFinishedDungeonData(
                    _state.Get<Missions>(),
                    _state.Get<Stations>(),
                    _state.Get<Mercenaries>(),
                    _state.Get<MagnumCargo>(),
                    _state.Get<MagnumProgression>(),
                    _state.Get<MagnumProjects>(),
                    _state.Get<StoryTriggers>(),
                    _state.Get<SpaceTime>(),
                    _state.Get<PopulationDebugData>(),
                    _state.Get<TravelMetadata>(),
                    _state.Get<RaidMetadata>(),
                    _state.Get<Statistics>(),
                    _state.Get<Factions>(),
                    _state.Get<ItemsPrices>(),
                    _state.Get<News>(),
                    _state.Get<FactionCachedData>(),
                    dungeonFinishedData,
                    _state.Get<Difficulty>(),
                    _state.Get<PerkFactory>(),
                    _state.Get<SpaceObjects>(),
                    SingletonMonoBehaviour<SpacemapContainer>.Instance.OrbitRings,
                    spaceShip);
                _state.Get<SaveManager>().RemoveAllDungeonSaves(_state.Get<SavedGameMetadata>().Slot);
                _state.Get<SaveManager>().SaveGame();
            }
            else if (fallbackFromDungeon)
            {
                MercenarySystem.CloneMercenariesInRaid(
                    _state.Get<SpaceTime>(),
                    _state.Get<MagnumProjects>(),
                    _state.Get<Mercenaries>(),
                    _state.Get<Difficulty>(),
                    _state.Get<PerkFactory>());
                _state.Get<Mercenaries>().MutatedQuasimorph = null;
                MagnumCargoSystem.ReturnShuttleItems(
                    magnumProgression,
                    _state.Get<MagnumCargo>(),
                    _state.Get<RaidMetadata>(),
                    _state.Get<SpaceTime>(),
                    _state.Get<Difficulty>(),
                    true);
                _state.Get<MonsterTransfer>().Clear();
            }

            InitScenario();

            spaceShip.RefreshVisual(magnumProgression);

            // The fade-out runs on CoroutineRunner, so it keeps going even if this object is
            // destroyed.
            GC.Collect();
            SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(UI.Fade.ProcessFadeOut(1f, 0.6f, true));
            SingletonMonoBehaviour<MusicPlayer>.Instance.IsForcePlay = false;
            SingletonMonoBehaviour<MusicPlayer>.Instance.FadeToNextTrack(MusicPlayer.Track.SpaceMode, 0.27f);
            
            // Every scenario already held in Scenarios is run and subscribed to StartMission,
            // separately from those that InitScenario runs through the queue.
            foreach (BaseSpacemodeScenario scenario in _state.Get<Scenarios>().Values)
            {
                scenario.Run();
                scenario.StartMission += StartMission;
            }

            // Only from this point does Update start ticking; the SpaceStarted mod hook follows.
            _initialized = true;
            UserModSystem.InvokeHook(_state, ModHookType.SpaceStarted);
        }

        /// <summary>
        /// Only the first accepted request goes on. A mission is passed to StartMission; when there
        /// is no mission, the station is visited.
        /// </summary>
        private void PrepareRaidScreenOnStartRaid(SpaceModeFinishedData data, Mission mission, Station station)
        {
            if (_finished)
            {
                return;
            }

            _finished = true;

            if (mission != null)
            {
                // A blocked mission starts no raid: space mode goes on, and the briefing is closed
                // back to the HUD.
                _finished = !mission.IsBlocked;
                if (mission.IsBlocked)
                {
                    UI.BackToDefault();
                }

                StartMission(data, mission);
                return;
            }

            VisitStation(data, station);
        }

        /// <summary>
        /// Ignored once finished. Otherwise it saves, marks the mode finished and raises OnFinished
        /// with only ExitToMainMenu set.
        /// </summary>
        private void EscScreenOnExitToMainMenu()
        {
            if (_finished)
            {
                return;
            }

            _state.Get<SaveManager>().SaveGame();
            _finished = true;

            var spaceModeFinishedData = new SpaceModeFinishedData
            {
                ExitToMainMenu = true
            };

            OnFinished(spaceModeFinishedData);
        }

        /// <summary>
        /// Sets the global default render pipeline as soon as the object is created.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GraphicsSettings.defaultRenderPipeline = _renderPipeline;
        }

        /// <summary>
        /// Runs each frame only between initialization and finish, in this order: mod hook, space
        /// game loop tick, second mod hook, then UI processing.
        /// </summary>
        private void Update()
        {
            if (!_initialized || _finished)
            {
                return;
            }

            UserModSystem.InvokeHook(_state, ModHookType.SpaceUpdateBeforeGameLoop);
            _state.Get<GameLoop>().Tick_Space();
            UserModSystem.InvokeHook(_state, ModHookType.SpaceUpdateAfterGameLoop);

            SingletonMonoBehaviour<UI>.Instance.Process(out var pixelPerfectCamSyncMove);
        }

        /// <summary>
        /// Unloads the spacemap scene, then restores the container's normal skybox and kills the
        /// container if it still exists. It detaches the menu handler and runs the SpaceFinished
        /// hook. Finally it hides the black hole pass and refreshes environment lighting for the
        /// restored skybox.
        /// </summary>
        protected override void OnDestroy()
        {
            SceneManager.UnloadScene("spacemap");

            // The container instance is read only after the null check.
            if (SingletonMonoBehaviour<SpacemapContainer>.Instance != null)
            {
                RenderSettings.skybox = SingletonMonoBehaviour<SpacemapContainer>.Instance.NormalSkybox;
                SingletonMonoBehaviour<SpacemapContainer>.Instance.Kill();
            }

            UI.Get<EscScreen>().ExitToMainMenu -= EscScreenOnExitToMainMenu;

            base.OnDestroy();
            UserModSystem.InvokeHook(_state, ModHookType.SpaceFinished);
            BlackHolePass.ShowHole = false;
            DynamicGI.UpdateEnvironment();
        }

        /// <summary>
        /// Returns null when the runner gives no scenario. A scenario whose type is already queued
        /// is removed from state and returned without being queued or run. Otherwise it is queued,
        /// and the queue processor is started if it is idle.
        /// </summary>
        public BaseScenario RunScenarioByStoryId(string storyId)
        {
            var scenarioRunner = new ScenarioRunner(gameObject);
            var scenario = scenarioRunner.RunSpaceScenario(storyId);

            if (scenario == null)
            {
                return null;
            }

            _state.Resolve(scenario);

            if (_scenarioQueue.All(existing => existing.GetType() != scenario.GetType()))
            {
                _scenarioQueue.Enqueue(scenario);
            }
            else 
            {
                _state.Remove(scenario);
                return scenario;
            }

            if (!_isProcessingQueue)
            {
                StartCoroutine(ProcessScenarioQueue());
            }

            return scenario;
        }

        /// <summary>
        /// Each scenario from the runner is resolved. It is queued only if CanStart is true and no
        /// scenario of its type is queued; otherwise it is removed from state. StartCoroutine runs
        /// ProcessScenarioQueue synchronously up to its first yield, so _isProcessingQueue is
        /// already true on the next pass and only one processor starts. If the queue was empty, the
        /// processor ends at once and the check runs again on the next pass.
        /// </summary>
        public void InitScenario()
        {
            var scenarioRunner = new ScenarioRunner(gameObject);
            foreach (var spaceScenario in scenarioRunner.RunSpaceScenarios())
            {
                _state.Resolve(spaceScenario);

                if (spaceScenario.CanStart() &&
                    _scenarioQueue.All(existingScenario => existingScenario.GetType() != spaceScenario.GetType()))
                    _scenarioQueue.Enqueue(spaceScenario);
                else
                    _state.Remove(spaceScenario);

                if (!_isProcessingQueue)
                {
                    StartCoroutine(ProcessScenarioQueue());
                }
            }
        }

        private bool _isProcessingQueue = false;

        /// <summary>
        /// Runs queued scenarios one at a time in FIFO order. Each one is subscribed to
        /// StartMission and awaited, and only then dequeued, so duplicate checks still see the
        /// running scenario.
        /// </summary>
        private IEnumerator ProcessScenarioQueue()
        {
            _isProcessingQueue = true;

            while (_scenarioQueue.Count > 0)
            {
                var scenario = _scenarioQueue.Peek();

                scenario.StartMission += StartMission;

                yield return StartCoroutine(RunScenarioCoroutine(scenario));

                _scenarioQueue.Dequeue();
            }

            _isProcessingQueue = false;
        }

        /// <summary>
        /// Calls Run, then checks IsRunning once per end of frame until it is false.
        /// </summary>
        private IEnumerator RunScenarioCoroutine(BaseSpacemodeScenario scenario)
        {
            scenario.Run();
            while (scenario.IsRunning)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
