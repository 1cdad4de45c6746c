/*
 * Builds a playable dungeon level into the shared state, either fresh from a generation plan or
 * preset, or by restoring a saved level from JSON. Both Create overloads begin with Preparations
 * and ResolveDependencies, which instantiate the dungeon prefab and resolve state into it. Every
 * later step reads and writes components through _state.Get, so call order matters: geometry
 * before renderers, obstacles before elevators and ladders, monsters and items before
 * win-condition counters, and the player before allies and transferred monsters. _plan and _dunGen
 * are kept between steps so later spawning reuses the generator that built the map; the fresh path
 * returns GeometryFail when every generation try fails.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    [RegisterInState]
    public class DungeonBuilder : MonoBehaviour
    {
        /// <summary>
        /// Instantiated anew on every Create call; the new instance becomes _dungeon and is exposed
        /// as Result.
        /// </summary>
        [SerializeField]
        private DungeonGameMode _dungeonPrefab;

        /// <summary>
        /// Never assigned in this class; it must already be set before either Create runs, since
        /// every step looks its components up through it.
        /// </summary>
        [InjectState]
        private readonly State _state;

        /// <summary>
        /// Created by Preparations and replaced on each build; generation uses its DebugMapRenderer
        /// and scenario setup uses its gameObject.
        /// </summary>
        private DungeonGameMode _dungeon;

        /// <summary>
        /// Chosen in GenerateGeometry and left null for a forced preset and for the JSON path,
        /// which makes SpawnDroppableContent and SpawnAllySquads return without spawning anything.
        /// </summary>
        private DungeonGenerationPlan _plan;

        /// <summary>
        /// Null when a preset was cloned or every retry failed, so the drop and room logic in
        /// SpawnDroppableContent checks it before each use.
        /// </summary>
        private DungeonGenerator _dunGen;

        /// <summary>
        /// Null before the first Create; after a GeometryFail it still returns the new, partly
        /// built instance, since nothing here destroys it.
        /// </summary>
        public DungeonGameMode Result => _dungeon;

        /// <summary>
        /// Builds a new level from inputMapData. Geometry must succeed before anything is spawned;
        /// on failure the method returns at once and none of the spawning or refresh steps run. The
        /// player is spawned after Populate so monsters and obstacles already occupy the map, and
        /// ally squads come after the player because they are placed around the player's position.
        /// </summary>
        public DungeonCreationResult Create(InputMapData inputMapData)
        {
            // The dungeon instance must exist before dependencies are resolved into it, so these
            // two calls open both Create paths in this order.
            Preparations();
            ResolveDependencies();
            // Runs before geometry and population so that SpawnDroppableContent, reached through
            // Populate, can read locationMetadata.EventId for mob-spawn, item-spawn and
            // item-despawn events.
            RandomizeIngameEvent(inputMapData);
            if (!GenerateGeometry(inputMapData))
            {
                return DungeonCreationResult.GeometryFail;
            }
            Populate(inputMapData);
            SpawnPlayer(inputMapData);
            SpawnAllySquads();
            InitControllers();
            // Scenarios are created after controllers exist, then given the same plan and
            // generator to add their own monsters.
            CreateScenario(inputMapData);
            GenerateByScenarios(_state.Get<Scenarios>());
        
            CreatureSystem.SpawnPlayerCutscene(_state.Get<Creatures>(), _state.Get<MapObstacles>(), _state.Get<MapRenderer>(), _state.Get<GameCamera>(), inputMapData);
            // Visibility caches are filled from the finished grid before the full redraw and the
            // fog and minimap refresh.
            VisibilitySystem.UpdateLastVisibleTiles(_state.Get<Visibilities>(), _state.Get<MapGrid>());
            VisibilitySystem.UpdateLastVisibleLiquids(_state.Get<Visibilities>(), _state.Get<MapGrid>());
            // The rectangle is inclusive on both ends, so for a 50 by 50 grid it spans columns and
            // rows 0 through 49, covering every tile.
            _state.Get<MapRenderer>().RefreshMapTilesInRect(0, 0, _state.Get<MapGrid>().MaxWidth - 1, _state.Get<MapGrid>().MaxHeight - 1);
            MapSystem.RefreshFogAndMinimap(_state.Get<MapController>(), _state.Get<Creatures>(), _state.Get<ItemsOnFloor>(), _state.Get<MapObstacles>(), _state.Get<MapRenderer>(), _state.Get<MapEntities>(), _state.Get<MapGrid>(), _state.Get<FireController>(), _state.Get<Visibilities>());
            // Pathfinding is set up only after all obstacles and creatures are in place.
            _state.Get<Pathfinder>().Initialize();
            // Mines, transferred monsters and removal of empty stores come last, so they act on
            // the fully populated level.
            ActivateMines();
            TransferMonsters();
            RemoveEmptyWatermelons();
            return DungeonCreationResult.Success;
        }

        /// <summary>
        /// Restores a saved level with no generation: LoadFromJSON fills the state components, then
        /// controllers are initialized and derived map data is recomputed from the loaded grid and
        /// obstacles. Mines, ally squads and empty-store removal from the fresh path are not
        /// repeated. IsFirstLoad is cleared so the dungeon can tell a restored level from a new
        /// one.
        /// </summary>
        public void Create(JSONNode jsonNode, InputMapData inputMapData)
        {
            Preparations();
            ResolveDependencies();
            LoadFromJSON(jsonNode);
        
            InitControllers();
        
            // Counters are filled here only where they still hold -1; see RecalculateWinCondition.
            RecalculateWinCondition();
        
            VisibilitySystem.RestoreRenderDecoys(_state.Get<MapObstacles>(), _state.Get<MapRenderer>(), _state.Get<Visibilities>());
            VisibilitySystem.RestoreHazardInfo(_state.Get<Visibilities>(), _state.Get<MapGrid>());
            CreatureSystem.SpawnPlayerCutscene(_state.Get<Creatures>(), _state.Get<MapObstacles>(), _state.Get<MapRenderer>(), _state.Get<GameCamera>(), inputMapData);
            MapSystem.RefreshFogAndMinimap(_state.Get<MapController>(), _state.Get<Creatures>(), _state.Get<ItemsOnFloor>(), _state.Get<MapObstacles>(), _state.Get<MapRenderer>(), _state.Get<MapEntities>(), _state.Get<MapGrid>(), _state.Get<FireController>(), _state.Get<Visibilities>());
            // Occupation, reachability, one-wide corridors and exposed cells are rebuilt in the
            // same order Populate uses after spawning.
            MapSystem.RefreshMapObstacleOccupation(_state.Get<MapGrid>(), _state.Get<MapObstacles>());
        
            MapSystem.MarkReachableCells(_state.Get<MapGrid>(), _state.Get<MapObstacles>(), _state.Get<MapMetadata>());
            MapSystem.CalculateOneWideCorridors(_state.Get<MapGrid>());
            MapSystem.CalculateObstaclesExposedCells(_state.Get<MapObstacles>());
        
            _state.Get<Pathfinder>().Initialize();
            // Only the restore path clears this flag; the fresh path leaves it as the prefab set
            // it.
            _dungeon.IsFirstLoad = false;
        
            TransferMonsters();
        }

        /// <summary>
        /// Places monsters handed over by MonsterTransfer on random free cells near the player. It
        /// needs the player to exist, so both Create paths call it after the player cutscene spawn.
        /// </summary>
        private void TransferMonsters()
        {
            List<Monster> transferredMonsters = _state.Get<MonsterTransfer>().SpawnMonsters(_state.Get<TurnController>(), _state.Get<Creatures>(), 2);
            // A null result here means no radius fit every monster; they are then left unplaced.
            HashSet<MapCell> viableSpawnCells = GetViableSpawnCellsForTransfer(transferredMonsters);
            if (viableSpawnCells == null)
            {
                return;
            }
            foreach (Monster transferredMonster in transferredMonsters)
            {
                // Each chosen cell is removed from the set, so no two monsters share a cell; the
                // set was sized to at least the monster count, so it never runs empty inside this
                // loop.
                MapCell cell = viableSpawnCells.GetRandomItem();
                viableSpawnCells.Remove(cell);
                CreatureSystem.UpdatePosition(_state.Get<MapRenderer>(), transferredMonster, cell.Position, true);
            }
        }

        /// <summary>
        /// Searches outward from the player for passable cells that are not the player's own cell,
        /// doubling the radius on each shortfall: radii 1, 2, 4, 8 and 16 over five attempts.
        /// Returns the first set with at least as many cells as monsters, or null after all five
        /// fall short. With no transferred monsters the first attempt always returns, since a count
        /// of zero is never above the set size.
        /// </summary>
        private HashSet<MapCell> GetViableSpawnCellsForTransfer(List<Monster> transferredMonsters)
        {
            int attemptsLeft = 5;
            CellPosition playerPos = _state.Get<Creatures>().Player.CreatureData.Position;
            int searchRadius = 1;
            ObstacleType cellMask = ObstacleType.Unexplored | ObstacleType.OneWayCorridor;
            while (attemptsLeft > 0)
            {
                // The search predicate accepts every cell, so the radius alone bounds it and the
                // passability and player-cell filters are applied afterwards.
                var cellEnumerable = _state.Get<MapGrid>().BreadthFirstSearch(playerPos, (MapCell cell) => true, searchRadius).Where(cell => cell.IsPassable(cellMask)).Where(cell => !cell.Position.Equals(playerPos));
                HashSet<MapCell> cells = cellEnumerable.ToHashSet();
                // For example, three monsters but only two cells at radius 1 spend one attempt and
                // retry at radius 2.
                if (cells.Count < transferredMonsters.Count)
                {
                    Debug.LogWarning($"TransferRadius == {searchRadius} is not enough to spawn all transferred monsters! " + "Consider increasing this value or change player spawn");
                    searchRadius *= 2;
                    attemptsLeft--;
                    continue;
                }
                return cells;
            }
            Debug.LogError("Couldn't spawn transferred monsters, not enough space");
            return null;
        }

        /// <summary>
        /// Loads the dungeon UI views, creates the dungeon instance, and pushes the raid
        /// mercenary's stats into the tooltip and item factories, so items created later during
        /// population use that mercenary's consumable stack bonus and weapon and armor durability
        /// multipliers. MercenaryInRaid must be set before Create is called.
        /// </summary>
        private void Preparations()
        {
            SingletonMonoBehaviour<UI>.Instance.LoadViews(GameLoopGroup.Dungeon);
            _dungeon = Object.Instantiate(_dungeonPrefab);
            Mercenaries mercenaries = _state.Get<Mercenaries>();
            SingletonMonoBehaviour<TooltipFactory>.Instance.SetCurrentMercenary(mercenaries.MercenaryInRaid);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(mercenaries.MercenaryInRaid.CreatureData.ConsumablesStackBonus);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(mercenaries.MercenaryInRaid.CreatureData.WeaponDurabilityMult);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(mercenaries.MercenaryInRaid.CreatureData.ArmorDurabilityMult);
        }

        /// <summary>
        /// Picks a dungeon event only for procedural missions, skipping the location whose custom
        /// id is "arrival" and BramfaturaInvasion missions; in every other case
        /// locationMetadata.EventId keeps whatever value it already had.
        /// </summary>
        private void RandomizeIngameEvent(InputMapData inputMapData)
        {
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            Stations stations = _state.Get<Stations>();
            Missions missions = _state.Get<Missions>();
            Factions factions = _state.Get<Factions>();
            string customID = raidMetadata.World.GetLocation(inputMapData.locationId).CustomID;
            if (raidMetadata.RaidType == RaidType.ProcMission && customID != "arrival")
            {
                Mission mission = missions.Get(raidMetadata);
                if (mission != null && mission.ProcMissionType != ProceduralMissionType.BramfaturaInvasion)
                {
                    locationMetadata.EventId = IngameEventSystem.RandomizeDungeonEvent(missions, factions, stations.Get(raidMetadata.StationId, logMissing: false), raidMetadata);
                }
            }
        }

        /// <summary>
        /// Resolves state into the instance that Preparations just created, then lets the dungeon
        /// and the UI resolve their own dependencies.
        /// </summary>
        private void ResolveDependencies()
        {
            _state.Resolve(_dungeon);
            _dungeon.ResolveDependencies();
            SingletonMonoBehaviour<UI>.Instance.ResolveDependencies();
        }

        /// <summary>
        /// Fills MapGrid and MapMetadata in one of three ways: a forced preset named by
        /// inputMapData, the plan's static-location preset, or procedural generation with up to 50
        /// seeded tries. After success it records the generated rooms when an Exordium generator
        /// was used and initializes the renderers and controllers. Returns false only when all
        /// procedural tries failed; both preset branches count as success.
        /// </summary>
        private bool GenerateGeometry(InputMapData inputMapData)
        {
            // Cleared so results of an earlier build don't carry over; a forced preset leaves both
            // null, and the static-location branch leaves _dunGen null.
            _plan = null;
            _dunGen = null;
            var isDungeonGeneratedWithErrors = false;
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            string customID = raidMetadata.World.GetLocation(inputMapData.locationId).CustomID;
            // The location ids are stored before any branch, so they are set even when generation
            // later fails.
            locationMetadata.LocationUniqueId = inputMapData.locationId;
            locationMetadata.LocationCustomId = customID;
            // A forced preset skips plan loading entirely, so _plan stays null and the plan-driven
            // drops and ally squads are skipped later.
            if (inputMapData.forceLoadSpecificPreset)
            {
                var preset = PresetLoader.LoadPreset(inputMapData.specificPresetBinaryId);
                _state.Get<MapGrid>().Clone(preset.MapGrid);
                _state.Get<MapMetadata>().Clone(preset.mapMetadata);
                // Each of the three branches refreshes this after cloning the grid.
                _state.Get<MapGrid>().RefreshFenceCheckRef();
            }
            else
            {
                Missions missions = _state.Get<Missions>();
                // EditorTestGeneration and Station raids load a plan by location id, while both
                // mission types take the plan stored on the mission for this location.
                switch (raidMetadata.RaidType)
                {
                    case RaidType.EditorTestGeneration:
                        DungeonGenerationPlanLoader.LoadPlan(out _plan, inputMapData.locationId);
                        break;
                    case RaidType.ProcMission:
                    case RaidType.StoryMission:
                    {
                        Mission mission = missions.Get(raidMetadata);
                        _plan = mission.LocationPlans[inputMapData.locationId];
                        break;
                    }
                    case RaidType.Station:
                        DungeonGenerationPlanLoader.LoadPlan(out _plan, inputMapData.locationId);
                        break;
                }
                
                var presetLoader = new PresetLoader();
                // A StaticLocation rule replaces generation with its first preset id; further ids
                // on that rule are not used here.
                var staticPresetRule = _plan.GetRule(PresetRuleType.StaticLocation);
                if (staticPresetRule != null)
                {
                    var preset = presetLoader.LoadSpecificPreset(staticPresetRule.PresetBinaryIds[0]);
                    _state.Get<MapGrid>().Clone(preset.MapGrid);
                    _state.Get<MapMetadata>().Clone(preset.mapMetadata);
                    _state.Get<MapGrid>().RefreshFenceCheckRef();
                }
                else
                {
                    // Lift, spaceship and ladder connection counts for this location are passed to
                    // the generator; entry and exit ladders are counted separately by flipping the
                    // two boolean arguments.
                    WorldConnectionsMap liftsMap = raidMetadata.World.GetConnectionsMap(TransitionType.Lifts);
                    WorldConnectionsMap laddersMap = raidMetadata.World.GetConnectionsMap(TransitionType.Ladders);
                    WorldConnectionsMap spaceshipsMap = raidMetadata.World.GetConnectionsMap(TransitionType.Spaceships);
                    InputGenData inputGenData = new InputGenData
                    {
                        LiftsCount = liftsMap.GetConnectionsCount(inputMapData.locationId, true, true),
                        SpaceshipsCount = spaceshipsMap.GetConnectionsCount(inputMapData.locationId, true, true),
                        EntryLaddersCount = laddersMap.GetConnectionsCount(inputMapData.locationId, true, false),
                        ExitLaddersCount = laddersMap.GetConnectionsCount(inputMapData.locationId, false, true)
                    };
                    // Every preset referenced by any rule is loaded into presetLoader before the
                    // loop, and that same loader is passed to each try.
                    foreach (PresetRule rule in _plan.Rules)
                    {
                        foreach (int presetBinaryId in rule.PresetBinaryIds)
                        {
                            presetLoader.LoadSpecificPreset(presetBinaryId);
                        }
                    }
                    // Up to 50 tries; the start time is taken once so the logged duration covers
                    // all tries together.
                    int retryCount = 50;
                    var time = System.DateTime.Now;
                    do
                    {
                        // The clock's ticks, truncated to int, seed Unity's Random, and the seed
                        // is stored in locationMetadata.Seed so the kept or last seed is logged
                        // and saved.
                        int newSeed = (int)System.DateTime.Now.Ticks;
                        locationMetadata.Seed = newSeed;
                        Random.InitState(newSeed);
                        _dungeon.DebugMapRenderer.gameObject.SetActive(true);
                        _dungeon.DebugMapRenderer.Initialize(50, 50);
                        _state.Get<DungeonGeneratedDebugData>().Clear();
                        // A new generator is built on each try, so a failed attempt's generator
                        // state is not reused; it is resolved against the state before brushes are
                        // set up from the plan.
                        _dunGen = new ExordiumDungeonGenerator(_dungeon.DebugMapRenderer, _plan.MapGridWidth, _plan.MapGridHeight);
                            
                        _state.Resolve(_dunGen);
                    
                        _dunGen.InitBrushes(_plan);
                        // Generate returns true on success, so the flag holds its inverse.
                        isDungeonGeneratedWithErrors = !_dunGen.Generate(_plan, presetLoader, inputGenData);
                        // Decremented before the loop check, so retryCount ends at 50 minus the
                        // number of tries; a first-try success logs 49.
                        retryCount--;
                        _dungeon.DebugMapRenderer.RedrawDebugLayer();
                        // Only a successful try copies its final grid and metadata into the state;
                        // failed tries skip the copy.
                        if (!isDungeonGeneratedWithErrors)
                        {
                            _state.Get<MapGrid>().Clone(_dunGen.FinalMapGrid);
                            _state.Get<MapMetadata>().Clone(_dunGen.FinalMapMetadata);
                            _state.Get<MapGrid>().RefreshFenceCheckRef();
                        }
                    }
                    while (isDungeonGeneratedWithErrors && retryCount > 0);
                    var generationTime = System.DateTime.Now - time;
                    Debug.Log($"Generation for locationId {customID}, seed {locationMetadata.Seed}, failedGeneration {isDungeonGeneratedWithErrors} with tryings count {retryCount} took {generationTime.TotalSeconds} seconds.");
                    // After all tries fail the generator is dropped, so later steps see no
                    // generator.
                    if (isDungeonGeneratedWithErrors)
                    {
                        _dunGen = null;
                    }
                }
            }
            if (!isDungeonGeneratedWithErrors)
            {
                // Only an Exordium generator exposes LevelStructure; for preset levels _dunGen is
                // null and GeneratedRooms keeps its earlier contents.
                var exordiumGenerator = _dunGen as ExordiumDungeonGenerator;
                if (exordiumGenerator != null)
                {
                    // Rebuilt on each successful generation with one entry per room, tagged with
                    // its group key, preset binary id and corner bounds.
                    locationMetadata.GeneratedRooms.Clear();
                    foreach (KeyValuePair<short, List<CommonRoom>> roomsByGroup in exordiumGenerator.LevelStructure.RoomsByGroups)
                    {
                        foreach (CommonRoom room in roomsByGroup.Value)
                        {
                            locationMetadata.GeneratedRooms.Add(new GeneratedRoomMetadata
                            {
                                PresetBinaryId = room.header.binaryId,
                                GroupId = roomsByGroup.Key,
                                LeftLowerCorner = room.LeftLowerCorner,
                                RightUpperCorner = room.RightUpperCorner
                            });
                        }
                    }
                }
                // Same initialization sequence as LoadFromJSON, run only once the grid holds its
                // final contents and size.
                _state.Get<Visibilities>().Resize(_state.Get<MapGrid>().MaxWidth, _state.Get<MapGrid>().MaxHeight);
                _state.Get<MapRenderer>().Initialize();
                _state.Get<GibsController>().Initialize();
                _state.Get<FogOfWar>().Initialize();
                _state.Get<ToxicController>().Initialize();
                _state.Get<HazardController>().Initialize();
                _state.Get<FireDrawer>().Initialize();
                _state.Get<FireController>().Initialize();
            }
            return !isDungeonGeneratedWithErrors;
        }

        /// <summary>
        /// Spawns what the metadata describes in dependency order: obstacles first with their
        /// occupation marked on the grid, then elevators and ladders wired to world connections,
        /// then monsters and floor items. Reachability, one-wide corridors and exposed cells are
        /// computed after that and before SpawnDroppableContent places the plan-driven drops.
        /// </summary>
        private void Populate(InputMapData inputMapData)
        {
            MapObstacleSystem.SpawnMapObstacles(_state.Get<MapObstacles>(), _state.Get<MapMetadata>());
            MapSystem.RefreshMapObstacleOccupation(_state.Get<MapGrid>(), _state.Get<MapObstacles>());
            InitElevators();
            InitLadders();
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            Mission mission = _state.Get<Missions>().Get(raidMetadata);
            // The faction equipment id and base tech level feed both the monster spawn here and
            // the drop generation below.
            MissionSystem.GetFactionEquipmentId(_state.Get<Factions>(), locationMetadata, mission, out var factionEquipmentId, out var baseTechLevel);
            CreatureSystem.SpawnMonsters(_state.Get<PerkFactory>(), _state.Get<Difficulty>(), _state.Get<Creatures>(), raidMetadata, _state.Get<TurnController>(), _state.Get<MapMetadata>(), factionEquipmentId, baseTechLevel);
            ItemOnFloorSystem.SpawnItems(_state.Get<ItemsOnFloor>(), _state.Get<MapGrid>(), _state.Get<MapMetadata>());
            MapSystem.MarkReachableCells(_state.Get<MapGrid>(), _state.Get<MapObstacles>(), _state.Get<MapMetadata>());
            MapSystem.CalculateOneWideCorridors(_state.Get<MapGrid>());
            MapSystem.CalculateObstaclesExposedCells(_state.Get<MapObstacles>());
            SpawnDroppableContent(inputMapData, _state.Get<MapMetadata>(), _plan, _dunGen, factionEquipmentId, baseTechLevel);
        }

        /// <summary>
        /// Expects a "Components" array whose entries hold a "Type" name resolved in this assembly
        /// and a "Content" node. A name that doesn't resolve gives a null key and a repeated type
        /// gives a duplicate key, and Dictionary.Add throws in both cases. Components load in two
        /// phases: map data first, then renderer and controller initialization, then the entities
        /// and controller contents placed on that map.
        /// </summary>
        private void LoadFromJSON(JSONNode jsonNode)
        {
            var jsonArray = jsonNode["Components"].AsArray;
            var typesToNodes = new Dictionary<System.Type, JSONNode>();
            foreach (var node in jsonArray.Children)
            {
                var type = typeof(DungeonBuilder).Assembly.GetType((string)node["Type"]);
                typesToNodes.Add(type, node["Content"]);
            }
            // Map-level data loads first, since the visibility check and the initializations below
            // read the grid's size.
            LoadContent<LocationMetadata>();
            LoadContent<Visibilities>();
            LoadContent<MapGrid>();
            LoadContent<MapMetadata>();
            Visibilities visible = _state.Get<Visibilities>();
            MapGrid mapGrid = _state.Get<MapGrid>();
            // When the save holds no tile or liquid visibility arrays, they are sized to the
            // loaded grid and refilled from it.
            if (visible.TileInfos == null || visible.LiquidInfos == null)
            {
                visible.Resize(mapGrid.MaxWidth, mapGrid.MaxHeight);
                VisibilitySystem.UpdateLastVisibleTiles(_state.Get<Visibilities>(), _state.Get<MapGrid>());
                VisibilitySystem.UpdateLastVisibleLiquids(_state.Get<Visibilities>(), _state.Get<MapGrid>());
            }
            // Same initialization order as GenerateGeometry, done before the contents these
            // controllers hold are loaded.
            _state.Get<MapRenderer>().Initialize();
            _state.Get<GibsController>().Initialize();
            _state.Get<FogOfWar>().Initialize();
            _state.Get<ToxicController>().Initialize();
            _state.Get<HazardController>().Initialize();
            _state.Get<FireDrawer>().Initialize();
            _state.Get<FireController>().Initialize();
            // Creatures, entities, items, obstacles, controller contents and scenarios load after
            // the map and controllers are ready.
            LoadContent<Creatures>();
            LoadContent<MapEntities>();
            LoadContent<ItemsOnFloor>();
            LoadContent<MapObstacles>();
            LoadContent<FireController>();
            LoadContent<ToxicController>();
            LoadContent<QmorphosController>();
            LoadContent<GibsController>();
            LoadContent<Scenarios>();
        
            // Loads one component of type T from its matching node; a component missing from the
            // state or from the JSON is logged as an error and skipped, so loading continues with
            // the next type.
            void LoadContent<T>() where T : class
            {
                var content = _state.Get<T>();
                if (content != null)
                {
                    if (!typesToNodes.TryGetValue(typeof(T), out var node))
                    {
                        Debug.LogError($"Failed init {typeof(T)}, no node in json.");
                        return;
                    }
                    MELLAFEN.LoadFromJSON.LoadJSON(content, node);
                }
                else Debug.LogError($"Failed load {typeof(T)} from json, no in state.");
            }
        }
        
        /// <summary>
        /// Spawns the raid mercenary, then applies a pending quasimorph mutation and a mercenary
        /// change, in that order, when Mercenaries holds them.
        /// </summary>
        private void SpawnPlayer(InputMapData inputMapData)
        {
            TurnController turns = _state.Get<TurnController>();
            MapMetadata mapMetadata = _state.Get<MapMetadata>();
            Mercenaries mercenaries = _state.Get<Mercenaries>();
            // Starts at the first level entry, or at CellPosition.Zero when the metadata lists no
            // entries.
            CellPosition cellPosition = ((mapMetadata.LevelEntries.Count > 0) ? mapMetadata.LevelEntries[0].Position : CellPosition.Zero);
            CreatureSystem.SpawnPlayer(_state.Get<Mercenaries>().MercenaryInRaid, _state.Get<Creatures>(), turns, _state.Get<GameCamera>(), _state.Get<EnvironmentManager>(), _state.Get<MapGrid>(), _state.Get<MapObstacles>(), inputMapData, cellPosition);
            Player player = _state.Get<Creatures>().Player;
            // The effects' visual state is refreshed once the player exists, before any mutation
            // or mercenary change is applied.
            player.CreatureData.EffectsController.RefreshVisualState();
            Mercenary mutatedQuasimorph = mercenaries.MutatedQuasimorph;
            if (mutatedQuasimorph != null)
            {
                player.MutateToQuasimorph(mutatedQuasimorph, false, false);
            }
            if (mercenaries.ChangedMercenary != null)
            {
                player.SetMercenary(mercenaries.ChangedMercenary, false);
            }
        }

        /// <summary>
        /// Shared by both Create paths. Sets up the Qmorphos controller, linked walls and doors and
        /// map health, then the map controller and its shadow casters, then refreshes tile indexes
        /// and redraws all tiles. Finally four controllers join the turn controller in a fixed
        /// order: Qmorphos, Toxic, Pathfinder and Fire.
        /// </summary>
        private void InitControllers()
        {
            MapGrid mapGrid = _state.Get<MapGrid>();
            MapRenderer mapRenderer = _state.Get<MapRenderer>();
            MapController mapController = _state.Get<MapController>();
            TurnController turnController = _state.Get<TurnController>();
            MapObstacles mapObstacles = _state.Get<MapObstacles>();
            _state.Get<QmorphosController>().Initialize();
            MapSystem.CheckLinkedWalls(mapGrid);
            MapSystem.CheckAllLinkedDoors(mapGrid, mapObstacles);
            MapSystem.FillMapWithHealth(mapGrid);
            mapController.Initialize();
            mapController.CreateShadowCasters();
            mapRenderer.RefreshMapTilesIndexes();
            // Indexes are refreshed before the full redraw, which covers every column and row
            // inclusive.
            mapRenderer.RefreshMapTilesInRect(0, 0, mapGrid.MaxWidth - 1, mapGrid.MaxHeight - 1);
            turnController.InsertFirstContender(_state.Get<QmorphosController>());
            turnController.InsertFirstContender(_state.Get<ToxicController>());
            turnController.InsertFirstContender(_state.Get<Pathfinder>());
            turnController.InsertFirstContender(_state.Get<FireController>());
        }

        /// <summary>
        /// Picks a scenario name: a story mission's StoryId, "ProceduralMission_" plus the
        /// procedural type for other missions (for example "ProceduralMission_Defense"), or
        /// "StationVisit" when there is no mission. Each dungeon scenario the runner returns for
        /// that name and the location's custom id is added to Scenarios and resolved against the
        /// state. Nothing is added when the location id is not in the world.
        /// </summary>
        private void CreateScenario(InputMapData inputMapData)
        {
            Missions missions = _state.Get<Missions>();
            RaidMetadata raid = _state.Get<RaidMetadata>();
            Scenarios scenarios = _state.Get<Scenarios>();
            string locationId = inputMapData.locationId;
            Mission mission = missions.Get(raid);
            GameLocation location = raid.World.GetLocation(locationId);
            if (location == null)
            {
                return;
            }
            string scenarioName;
            if (mission != null)
            {
                scenarioName = (mission.IsStoryMission ? mission.StoryId : "ProceduralMission_" + mission.ProcMissionType);
            }
            else
            {
                scenarioName = "StationVisit";
            }
            // The runner is attached to the dungeon's own game object.
            ScenarioRunner scenarioRunner = new ScenarioRunner(_dungeon.gameObject);
            List<BaseDungeonScenario> dungeonScenarios = scenarioRunner.RunDungeonScenarios(raid, _state.Get<Stations>(), scenarioName, location.CustomID);
            // A null list means no scenarios apply, and Scenarios is left unchanged.
            if (dungeonScenarios != null)
            {
                foreach (BaseDungeonScenario scenario in dungeonScenarios)
                {
                    scenarios.Values.Add(scenario);
                    _state.Resolve(scenario);
                }
            }
        }

        /// <summary>
        /// Gives each dungeon scenario a chance to spawn monsters with the current plan and
        /// generator; entries that are not dungeon scenarios fail the cast and are skipped.
        /// </summary>
        private void GenerateByScenarios(Scenarios scenarios)
        {
            foreach (BaseScenario value in scenarios.Values)
            {
                var baseDungeonScenario = value as BaseDungeonScenario;
                baseDungeonScenario?.SpawnMonstersOnCreate(_plan, _dunGen);
            }
        }

        /// <summary>
        /// Sets monster and item budgets and places them through the generator. Budgets start from
        /// the plan's limits, are scaled by progression and difficulty for procedural missions, get
        /// Hyperwave scanner bonuses, and are replaced outright on Bramfatura invasion stages.
        /// Monster units come from quest groups, additional ids, points and a mob-spawn event;
        /// items come from container drops, generated drops and an item-spawn event, minus
        /// despawn-event items. Finally fills kill counters for the win condition.
        /// </summary>
        private void SpawnDroppableContent(InputMapData inputMapData, MapMetadata mapMetadata, DungeonGenerationPlan plan, DungeonGenerator dunGen, string factionEquipmentId, int baseTechLevel)
        {
            if (plan == null)
            {
                return;
            }
            int monsterPoints = 0;
            int itemPoints = 0;
            int techLevelBonus = 0;
            RaidMetadata raid = _state.Get<RaidMetadata>();
            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            MapObstacles mapObstacles = _state.Get<MapObstacles>();
            ItemsPrices itemsPrices = _state.Get<ItemsPrices>();
            DungeonGeneratedDebugData dungeonGeneratedDebugData = _state.Get<DungeonGeneratedDebugData>();
            Difficulty difficulty = _state.Get<Difficulty>();
            Statistics statistics = _state.Get<Statistics>();
            Mission mission = _state.Get<Missions>().Get(raid);
            Mercenaries mercenaries = _state.Get<Mercenaries>();
            // The raid's station: the mission's one, or the visited one when there is no mission.
            Station missionFactionStation = _state.Get<Stations>().Get(raid.StationId, logMissing: false);
            // The raid's faction: the mission's victim, or the visited station's owner.
            Faction missionFaction = ((mission == null) ? (missionFactionStation == null ? null : _state.Get<Factions>().Get(missionFactionStation.OwnerFactionId)) : _state.Get<Factions>().Get(mission.VictimFactionId, true));
            // Raid types not listed here, such as Station, keep both budgets at zero, so they get
            // only scanner bonuses and event spawns.
            switch (raid.RaidType)
            {
            case RaidType.EditorTestGeneration:
                monsterPoints = plan.MonstersPointsLimit;
                itemPoints = plan.ItemsPointsLimit;
                break;
            case RaidType.ProcMission:
            case RaidType.StoryMission:
                monsterPoints = plan.MonstersPointsLimit;
                itemPoints = plan.ItemsPointsLimit;
                if (!mission.IsStoryMission)
                {
                    ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
                    monsterPoints = Data.ProgressionDifficulty.GetMonsterSpawnPoints(statistics.GetStatistic(StatisticType.TotalMissionsComplete), plan.MonstersPointsLimit, difficulty);
                    // Rounded after applying the mission multiplier: 40 points at 1.5 give 60, and
                    // 41 at 1.25 give 51.25, rounded to 51.
                    itemPoints = Mathf.RoundToInt((float)Data.ProgressionDifficulty.GetItemSpawnPoints(statistics.GetStatistic(StatisticType.TotalMissionsComplete), plan.ItemsPointsLimit, difficulty) * procMissionRecord.ItemsDropPointsMult);
                    // Control missions zero both budgets before the scanner bonus is added below,
                    // so a scanned floor still gets that bonus, and quest groups, additional ids
                    // and events still apply.
                    if (mission.ProcMissionType == ProceduralMissionType.Control)
                    {
                        monsterPoints = 0;
                        itemPoints = 0;
                    }
                }
                break;
            }
            string locationId = _state.Get<LocationMetadata>().LocationCustomId;
            HyperwaveScannerDepartment department = magnumProgression.GetDepartment<HyperwaveScannerDepartment>();
            // Scanner bonuses never apply to editor test generation and need TryScanFloor to
            // succeed for this location; the tech-level bonus feeds only item drops, never monster
            // tech level.
            if (raid.RaidType != RaidType.EditorTestGeneration && department.TryScanFloor(locationId))
            {
                monsterPoints += magnumProgression.HyperWaveEnemyFloorBonus;
                itemPoints += magnumProgression.HyperWaveItemDropBonus;
                techLevelBonus += magnumProgression.HyperWaveTechLevelBonus;
            }
            // The generator gets the final grid and metadata before any monster or item is placed
            // through it.
            dunGen?.SetFinalData(_state.Get<MapGrid>(), _state.Get<MapMetadata>());
            List<Unit> monstersDrop = new List<Unit>();
            // Invasion stages have a custom id containing "stage", and the rest parses as the
            // stage number, so "stage3" gives 3. That number sets the base tech level, clamped to
            // 1 through MaxTechLevel, and a monster budget of base plus per-floor points times the
            // stage; both budgets replace every earlier value, scanner point bonuses included.
            if (mission != null && mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion && locationId.Contains("stage"))
            {
                int stage = ParseHelper.ParseInt(locationId.Replace("stage", string.Empty));
                raid.BramfaturaId = mission.BramfaturaId + "_invasion";
                raid.QMorphosMinLevel = 1000;
                raid.QMorphosLevel = 1000;
                baseTechLevel = Mathf.Clamp(stage, 1, Data.Global.MaxTechLevel);
                monsterPoints = Mathf.RoundToInt(Data.Global.BramfaturaMonsterPointsBase + Data.Global.BramfaturaMonsterPointsPerFloor * stage);
                itemPoints = Mathf.RoundToInt(Data.Global.BramfaturaItemPoints);
            }
            // Quest groups are generated by count rather than points, at the base tech level plus
            // the plan's quest bonus, and flagged as quest groups.
            if (plan.QuestGroupsCount > 0)
            {
                monstersDrop.AddRange(UnitGenerationSystem.GenerateUnitsByCount(_state.Get<Statistics>(), _state.Get<Difficulty>(), plan.MonstersTableIds, factionEquipmentId, plan.QuestGroupsCount, baseTechLevel + plan.QuestGroupTechLevelBonus, new UnitGenerationConditions
                {
                    IgnoreImmobile = true,
                    IgnorePrevTechLevels = true,
                    IsQuestGroup = true
                }));
            }
            // Each additional id becomes its own one-member unit at the base tech level.
            foreach (string additionalMonsterId in plan.AdditionalMonsterIdsDrop)
            {
                Unit unit = new Unit
                {
                    FactionId = factionEquipmentId,
                    TechLevelLimit = baseTechLevel
                };
                unit.Members.Add(additionalMonsterId);
                monstersDrop.Add(unit);
            }
            // Points-based units need both a monster table and a positive budget.
            if (plan.MonstersTableIds.Count > 0 && monsterPoints > 0)
            {
                monstersDrop.AddRange(UnitGenerationSystem.GenerateUnitsByPoints(_state.Get<Statistics>(), _state.Get<Difficulty>(), plan.MonstersTableIds, factionEquipmentId, monsterPoints, baseTechLevel, default(UnitGenerationConditions)));
            }
            // Same entry-or-zero start as SpawnPlayer; GetPlayerSpawnPos takes it by ref, so the
            // generator excludes monsters from the room at the resolved spawn cell.
            CellPosition cellPosition = ((mapMetadata.LevelEntries.Count > 0) ? mapMetadata.LevelEntries[0].Position : CellPosition.Zero);
            CreatureSystem.GetPlayerSpawnPos(_state.Get<MapObstacles>(), inputMapData, ref cellPosition, out var elevator, out var ladder);
            if (dunGen != null)
            {
                dunGen.ExcludeMonstersFromRoomAt(cellPosition);
            }
            // A mob-spawn event adds units only when its minimum points are positive; "VICTIM" as
            // faction means the mission's victim faction, and a custom unit drop id replaces the
            // plan's tables with that single id. Each event unit gets the event's alliance and a
            // debug note.
            if (Data.Events.TryGet<MobSpawnEventRecord>(locationMetadata.EventId, out var mobSpawnEvent))
            {
                if (mobSpawnEvent.PointsRange.Min > 0)
                {
                    string factionId = ((mobSpawnEvent.FactionId == "VICTIM") ? mission.VictimFactionId : mobSpawnEvent.FactionId);
                    bool hasCustomUnitDrop = !string.IsNullOrEmpty(mobSpawnEvent.CustomUnitDropId);
                    Statistics statistics2 = _state.Get<Statistics>();
                    Difficulty difficulty2 = _state.Get<Difficulty>();
                    List<string> monsterIds;
                    if (!hasCustomUnitDrop)
                    {
                        monsterIds = plan.MonstersTableIds;
                    }
                    else
                    {
                        monsterIds = new List<string>();
                        monsterIds.Add(mobSpawnEvent.CustomUnitDropId);
                    }
                    foreach (Unit eventUnit in UnitGenerationSystem.GenerateUnitsByPoints(statistics2, difficulty2, monsterIds, factionId, mobSpawnEvent.PointsRange.RandomValue, baseTechLevel, new UnitGenerationConditions
                    {
                        IsEventGroup = true
                    }))
                    {
                        eventUnit.Alliance = mobSpawnEvent.AllianceType;
                        eventUnit.DebugNote = "Event " + locationMetadata.EventId + " group";
                        monstersDrop.Add(eventUnit);
                    }
                }
                // Door blocking applies whenever the event asks for it, even when it spawns no
                // units.
                if (mobSpawnEvent.BlockAllDoors)
                {
                    foreach (Door door in mapObstacles.Doors)
                    {
                        door.BlockDoor();
                    }
                }
            }
            if (dunGen != null)
            {
                // Every collected unit is placed in one call, after all sources have added theirs.
                dunGen.SpawnMonsters(plan, monstersDrop);
            }
            if (raid.RaidType != RaidType.EditorTestGeneration)
            {
                // Defense missions build a fresh generator over the existing grid and run it as a
                // static location, so the item placement below goes through this new generator
                // even on preset levels.
                if (raid.RaidType == RaidType.ProcMission && mission.ProcMissionType == ProceduralMissionType.Defense)
                {
                    MapGrid mapGrid = _state.Get<MapGrid>();
                    dunGen = new ExordiumDungeonGenerator(_dungeon.DebugMapRenderer, mapGrid.MaxWidth, mapGrid.MaxHeight);
                    _state.Resolve(dunGen);
                    dunGen.SetFinalData(mapGrid, _state.Get<MapMetadata>());
                    dunGen.ExecuteAsStaticLocation();
                }
                // Without a despawn event, restrictedItems stays null and baseItemPrice stays 0,
                // so the despawn step below is skipped.
                int baseItemPrice = 0;
                List<ItemClass> restrictedItems = null;
                if (Data.Events.TryGet<ItemDespawnEventRecord>(locationMetadata.EventId, out var itemDespawnEvent))
                {
                    baseItemPrice = itemDespawnEvent.PointsRange.RandomValue;
                    restrictedItems = itemDespawnEvent.ItemsClasses;
                }
                int storageDropBonus = 0;
                Mercenary mercenaryInRaid = mercenaries.MercenaryInRaid;
                if (mercenaryInRaid != null)
                {
                    storageDropBonus += mercenaryInRaid.CreatureData.GetAdditionalStorageDropBonus();
                }
                // itemPoints and baseItemPrice are passed by ref, so the generated drops and the
                // despawn step below work with whatever values container drops leave.
                SpawnSystem.SpawnManualItemDropForContainers(raid, mapObstacles, itemsPrices, dungeonGeneratedDebugData, baseTechLevel + techLevelBonus, ref itemPoints, restrictedItems, ref baseItemPrice, storageDropBonus);
                List<GeneratedItemData> generatedItems = ItemDropSystem.GenerateItems(itemsPrices, missionFactionStation, missionFaction, techLevelBonus, itemPoints, out var bodyArmorSlotMult, baseTechLevel);
                if (Data.Events.TryGet<ItemSpawnEventRecord>(locationMetadata.EventId, out var itemSpawnEvent))
                {
                    List<GeneratedItemData> collection = ItemDropSystem.GenerateItems(itemsPrices, itemSpawnEvent.ItemsIds, itemSpawnEvent.PointsRange.RandomValue);
                    generatedItems.AddRange(collection);
                }
                // Despawn runs only when the event named item classes and a positive base price.
                if (restrictedItems != null && baseItemPrice > 0)
                {
                    ItemDropSystem.DespawnItems(itemsPrices, generatedItems, restrictedItems, baseItemPrice);
                }
                if (dunGen != null)
                {
                    dunGen.SpawnItems(plan, generatedItems, bodyArmorSlotMult);
                }
                // Special items from the plan are placed last; a failure is only logged.
                if (dunGen != null && !dunGen.SpawnSpecialItems(plan.AdditionalItemIdsDrop))
                {
                    Debug.LogError("Failed spawn special item!!!");
                }
            }
            // Counts only non-event monsters, and overwrites the counter whenever this location
            // has one. Mathf.RoundToInt rounds halves to even: 17 monsters at 0.5 give 8.5, which
            // becomes 8, and 19 at 0.5 give 9.5, which becomes 10.
            if (raid.WinCondition.WinCondition == WinCondition.KillAllPercent)
            {
                if (raid.WinCondition.StageCounters.ContainsKey(locationId))
                {
                    Creatures creatures = _state.Get<Creatures>();
                    int monstersCount = 0;
                    foreach (Creature monster in creatures.Monsters)
                    {
                        if (!monster.CreatureData.IsEventCreature)
                        {
                            monstersCount++;
                        }
                    }
                    float killPercent = ParseHelper.ParseFloat(raid.WinCondition.WinConditionParameters[0]);
                    int killsRequired = Mathf.RoundToInt((float)monstersCount * killPercent);
                    raid.WinCondition.StageCounters[locationId] = killsRequired;
                }
            }
            else if (raid.WinCondition.WinCondition == WinCondition.KillMonsterGroups && raid.WinCondition.StageCounters.ContainsKey(locationId))
            {
                // The quest counter is filled only while it still holds -1, counting non-event
                // quest creatures; a counter already set is kept.
                Creatures creatures2 = _state.Get<Creatures>();
                if (raid.WinCondition.StageCounters[locationId] == -1)
                {
                    int questMonstersCount = 0;
                    foreach (Creature monster2 in creatures2.Monsters)
                    {
                        if (!monster2.CreatureData.IsEventCreature && monster2.CreatureData.IsQuestCreature)
                        {
                            questMonstersCount++;
                        }
                    }
                    raid.WinCondition.StageCounters[locationId] = questMonstersCount;
                }
            }
        }

        /// <summary>
        /// Spawns an ally squad only for procedural missions whose beneficiary is the proxy
        /// company's faction, when the ProxyCompanyAllySquad upgrade is on. The unit is led by and
        /// filled with the faction's guard creature, 1 to 3 members since the integer Random.Range
        /// excludes its upper bound. It is placed around the player, so SpawnPlayer must run first,
        /// and every spawned monster is switched to the player's alliance.
        /// </summary>
        private void SpawnAllySquads()
        {
            if (_plan == null)
            {
                return;
            }
            MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            Difficulty difficulty = _state.Get<Difficulty>();
            PerkFactory perkFactory = _state.Get<PerkFactory>();
            Mission mission = _state.Get<Missions>().Get(raidMetadata);
            ProxyCorpDepartment department = magnumProgression.GetDepartment<ProxyCorpDepartment>();
            if (raidMetadata.RaidType != RaidType.EditorTestGeneration && raidMetadata.RaidType == RaidType.ProcMission && mission.BeneficiaryFactionId == department.ProxyFactionId && magnumProgression.ProxyCompanyAllySquad)
            {
                Faction faction = _state.Get<Factions>().Get(mission.BeneficiaryFactionId, true);
                Unit unit = new Unit
                {
                    FactionId = faction.Id,
                    TechLevelLimit = faction.CurrentTechLevel
                };
                unit.LeaderMobClassId = faction.Record.GuardCreatureId;
                int squadSize = Random.Range(1, 4);
                for (int i = 0; i < squadSize; i++)
                {
                    unit.Members.Add(faction.Record.GuardCreatureId);
                }
                Creatures creatures = _state.Get<Creatures>();
                TurnController turnController = _state.Get<TurnController>();
                DungeonGeneratedDebugData dungeonGeneratedDebugData = _state.Get<DungeonGeneratedDebugData>();
                MapGrid mapGrid = _state.Get<MapGrid>();
                foreach (Monster monster in SpawnSystem.SpawnFixedGroup(perkFactory, difficulty, turnController, dungeonGeneratedDebugData, mapGrid, creatures, raidMetadata, creatures.Player.CreatureData.Position, unit, 2, 2, 6, 6, true, "Proxy company ally squad (" + faction.Id + ")"))
                {
                    monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
                }
            }
        }

        /// <summary>
        /// Gives each elevator obstacle an index. When the world has one location and no lift
        /// connection touches this one, elevators are numbered 1, 2, 3 in obstacle order without
        /// further setup. Otherwise the gateway indexes of lift connections that start or end here
        /// are collected in connection order, and the i-th elevator takes the i-th index and
        /// finishes its setup.
        /// </summary>
        private void InitElevators()
        {
            List<InteractElevator> elevators = new List<InteractElevator>();
            MapObstacles mapObstacles = _state.Get<MapObstacles>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            WorldConnectionsMap connectionsMap = _state.Get<RaidMetadata>().World.GetConnectionsMap(TransitionType.Lifts);
            List<int> gatewayIndexes = new List<int>();
            // Elevators are collected in the order of MapObstacles.Obstacles, which decides which
            // elevator gets which index.
            foreach (MapObstacle obstacle in mapObstacles.Obstacles)
            {
                if (obstacle.Elevator != null)
                {
                    elevators.Add(obstacle.Elevator);
                }
            }
            if (_state.Get<RaidMetadata>().World == null)
            {
                int index = 1;
                foreach (InteractElevator elevator in elevators)
                {
                    elevator.ElevatorIndex = index;
                    index++;
                }
                return;
            }
            foreach (LocationConnection connection in connectionsMap.Connections)
            {
                if (connection.To.LocationUniqueId == locationMetadata.LocationUniqueId && gatewayIndexes.IndexOf(connection.To.GatewayIndex) == -1)
                {
                    gatewayIndexes.Add(connection.To.GatewayIndex);
                }
                if (connection.From.LocationUniqueId == locationMetadata.LocationUniqueId && gatewayIndexes.IndexOf(connection.From.GatewayIndex) == -1)
                {
                    gatewayIndexes.Add(Mathf.Abs(connection.From.GatewayIndex));
                }
            }
            if (gatewayIndexes.Count == 0 && _state.Get<RaidMetadata>().World.LocationsCount == 1)
            {
                int index = 1;
                foreach (InteractElevator elevator in elevators)
                {
                    elevator.ElevatorIndex = index;
                    index++;
                }
                return;
            }
            // Pairing is purely positional: one elevator per collected gateway index.
            for (int i = 0; i < gatewayIndexes.Count; i++)
            {
                elevators[i].ElevatorIndex = gatewayIndexes[i];
                elevators[i].InitAfterIndexSet();
            }
        }

        /// <summary>
        /// Classifies each ladder by the cell one row lower in Y: a missing cell or a wall surface
        /// makes it a bottom-to-up entry ladder, anything else an exit ladder. Lift-style pairing
        /// follows: each connection leaving this location takes the next exit ladder and each
        /// arriving one the next entry ladder. Running out of either kind logs an error and stops
        /// all further assignment. Nothing is done when the raid has no world.
        /// </summary>
        private void InitLadders()
        {
            if (_state.Get<RaidMetadata>().World == null)
            {
                return;
            }
            WorldConnectionsMap connectionsMap = _state.Get<RaidMetadata>().World.GetConnectionsMap(TransitionType.Ladders);
            List<InterfloorLadder> exitLadders = new List<InterfloorLadder>();
            List<InterfloorLadder> entryLadders = new List<InterfloorLadder>();
            MapGrid mapGrid = _state.Get<MapGrid>();
            MapObstacles mapObstacles = _state.Get<MapObstacles>();
            LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
            int exitIndex = 0;
            int entryIndex = 0;
            foreach (MapObstacle obstacle in mapObstacles.Obstacles)
            {
                if (!(obstacle.Ladder == null))
                {
                    MapCell cell = mapGrid.GetCell(obstacle.pos.X, obstacle.pos.Y - 1);
                    // The direction is stored on the ladder itself as well as used for sorting.
                    bool isFromBottomToUp = obstacle.Ladder.IsFromBottomToUp = cell == null || cell.IsWallSurfaceType;
                    if (isFromBottomToUp)
                    {
                        entryLadders.Add(obstacle.Ladder);
                    }
                    else
                    {
                        exitLadders.Add(obstacle.Ladder);
                    }
                }
            }
            foreach (LocationConnection connection in connectionsMap.Connections)
            {
                if (connection.From.LocationUniqueId == locationMetadata.LocationUniqueId)
                {
                    if (exitIndex >= exitLadders.Count)
                    {
                        Debug.LogError($"Failed init ladder! exitIndex {exitIndex}, total ladders number {exitLadders.Count}");
                        break;
                    }
                    // The visual is refreshed before the endpoints are set.
                    exitLadders[exitIndex].RefreshVisual();
                    exitLadders[exitIndex].From = connection.From;
                    exitLadders[exitIndex].To = connection.To;
                    exitIndex++;
                }
                if (connection.To.LocationUniqueId == locationMetadata.LocationUniqueId)
                {
                    if (entryIndex >= entryLadders.Count)
                    {
                        Debug.LogError($"Failed init ladder! entryIndex {entryIndex}, total ladders number {entryLadders.Count}");
                        break;
                    }
                    entryLadders[entryIndex].RefreshVisual();
                    // Entry ladders store the connection reversed, so From is always this
                    // location's end of the link.
                    entryLadders[entryIndex].From = connection.To;
                    entryLadders[entryIndex].To = connection.From;
                    entryIndex++;
                }
            }
        }

        /// <summary>
        /// Raids with no mission or with a story mission get no land mines.
        /// </summary>
        private void ActivateMines()
        {
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            Mission mission = _state.Get<Missions>().Get(raidMetadata);
            if (mission != null && !mission.IsStoryMission)
            {
                SpawnSystem.SpawnLandMines(_state.Get<TurnController>(), _state.Get<MapGrid>(), _state.Get<MapEntities>(), _state.Get<Creatures>(), _state.Get<ItemsOnFloor>());
            }
        }

        /// <summary>
        /// Kills every obstacle whose store is empty and marked KillObstacleWhenEmpty. Targets are
        /// gathered into a pooled list first and killed in a second pass rather than while
        /// iterating Obstacles; the list is returned to the pool afterwards.
        /// </summary>
        private void RemoveEmptyWatermelons()
        {
            MapObstacles mapObstacles = _state.Get<MapObstacles>();
            List<MapObstacle> obstaclesToKill = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
            foreach (MapObstacle obstacle in mapObstacles.Obstacles)
            {
                if (obstacle.Store != null && obstacle.Store.storage.Empty && obstacle.Store.KillObstacleWhenEmpty)
                {
                    obstaclesToKill.Add(obstacle);
                }
            }
            foreach (MapObstacle emptyObstacle in obstaclesToKill)
            {
                emptyObstacle.Kill(out var _);
            }
            CollectionPool<List<MapObstacle>, MapObstacle>.Release(obstaclesToKill);
        }

        /// <summary>
        /// Used on reload. For KillAllPercent and KillMonsterGroups it fills this location's
        /// counter only while it still holds -1, then runs the kill check; ItemInInventoryById
        /// checks the player's inventory instead. Unlike SpawnDroppableContent, the kill-percent
        /// count here excludes monsters allied with the player rather than event creatures, and the
        /// quest count does not exclude event creatures.
        /// </summary>
        private void RecalculateWinCondition()
        {
            Creatures creatures = _state.Get<Creatures>();
            RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
            string locationId = _state.Get<LocationMetadata>().LocationCustomId;
            if (raidMetadata.WinCondition.WinCondition == WinCondition.KillAllPercent)
            {
                if (raidMetadata.WinCondition.StageCounters.ContainsKey(locationId) && raidMetadata.WinCondition.StageCounters[locationId] == -1)
                {
                    int hostileMonstersCount = 0;
                    foreach (Creature monster in creatures.Monsters)
                    {
                        if (!monster.IsAlly(creatures.Player))
                        {
                            hostileMonstersCount++;
                        }
                    }
                    float killPercent = ParseHelper.ParseFloat(raidMetadata.WinCondition.WinConditionParameters[0]);
                    // For example, 12 hostile monsters at 0.25 require 3 kills.
                    int killsRequired = Mathf.RoundToInt((float)hostileMonstersCount * killPercent);
                    raidMetadata.WinCondition.StageCounters[locationId] = killsRequired;
                }
                raidMetadata.WinCondition.CheckKillAllPercentWinCondition();
            }
            else if (raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById)
            {
                MagnumProgression magnumProgression = _state.Get<MagnumProgression>();
                raidMetadata.WinCondition.CheckItemConditions(creatures.Player.CreatureData.Inventory, magnumProgression);
            }
            else if (raidMetadata.WinCondition.WinCondition == WinCondition.KillMonsterGroups)
            {
                if (raidMetadata.WinCondition.StageCounters.ContainsKey(locationId) && raidMetadata.WinCondition.StageCounters[locationId] == -1)
                {
                    int questMonstersCount = 0;
                    foreach (Creature monster2 in creatures.Monsters)
                    {
                        if (monster2.CreatureData.IsQuestCreature)
                        {
                            questMonstersCount++;
                        }
                    }
                    raidMetadata.WinCondition.StageCounters[locationId] = questMonstersCount;
                }
                raidMetadata.WinCondition.CheckKillAllPercentWinCondition();
            }
        }
    }
}
