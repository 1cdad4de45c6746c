/*
 * Runs a defence mission on a turn counter. Initialize hides the obstacle in the dungeon game mode
 * and starts a coroutine that, one frame later, copies the first global light's colour and
 * intensity from the mission plan of the stage1 location. Each ProcessTick advances the saved
 * counter, spawns attack waves at fixed turns, and from turn 80 reports the defence complete once
 * no hostile monsters remain.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    // Не имеет визала.
    // Каждые x тиков спавнит мобов. 
    // Работает и из сейв лоадера мне тоже. 
    public class MissionDefenseWavesSpawner : MapObstacleComponent
    {
        [Save] private int _turn = 0;
        
        [Inject] private readonly Missions _missions;
        [Inject] private readonly Factions _factions;
        
        [Inject] private readonly Stations _stations;
        [Inject] private readonly Statistics _statistics;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly PerkFactory _perkFactory;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly LocationMetadata _locationMetadata;
        [Inject] private readonly Difficulty _difficulty;
        [Inject] private readonly DungeonGeneratedDebugData _debugData;

        public override bool IsInteractable => false;
        public int TurnsPassed => _turn;
        
        /// <summary>
        /// True from turn 81 on, one turn after ProcessTick starts checking for completion.
        /// </summary>
        public bool KillSurvivorsStage => _turn > 80;
        /// <summary>
        /// Counts monsters of type Monster that are not allied with the player; other creature
        /// types in the list are not counted.
        /// </summary>
        public int SurvivorsCount
        {
            get
            {
                var count = 0;
                foreach (var monster in _creatures.Monsters)
                {
                    if (monster is Monster m && !m.IsAlly(_creatures.Player))
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _mapObstacle.IgnoreVisibilitySystem = true;
            _mapObstacle.SetRendering(SingletonMonoBehaviour<DungeonGameMode>.Instance == null);
            _mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;
            StartCoroutine(Process());
        }

        private IEnumerator Process()
        {
            // Тут будет какая-то жесть, потому что свойтс локейшона делается в следующем кадре!! Так необходимо ждать
            yield return new WaitForEndOfFrame();
            // Only procedural missions get the light colour, and the loop stops at the first
            // obstacle with a global light.
            if (_raidMetadata.RaidType == RaidType.ProcMission)
            {
                var plan = _missions.Get(_raidMetadata);
                foreach (var obstacle in _mapObstacles.Obstacles)
                {
                    if (obstacle.HasComponent<LightMapComp>())
                    {
                        var lightmapcomp = obstacle.GetComponent<LightMapComp>();
                        if (lightmapcomp.light.lightType == UnityEngine.Rendering.Universal.Light2D.LightType.Global)
                        {
                            // First location is always stage1
                            var defLoc = plan.WorldStructure.GetLocationByCustomID("stage1");
                            lightmapcomp.light.color = plan.LocationPlans[defLoc.UniqueInternalID].GlobalLightColor;
                            lightmapcomp.light.intensity = plan.LocationPlans[defLoc.UniqueInternalID].GlobalLightIntensity;
                            break;
                        }
                    }
                }
            }
        }

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;
        }

        /// <summary>
        /// Waves 0, 1 and 2 fire exactly at turns 5, 25 and 50, so a counter restored past one of
        /// them does not repeat that wave. The completion call repeats on every tick from turn 80
        /// on which no survivors remain.
        /// </summary>
        public void ProcessTick()
        {
            _turn++;
            
            if (_turn == 5)
            {
                SpawnMonsters(0);
            }
            
            if (_turn == 25)
            {
                SpawnMonsters(1);
            }
            
            if (_turn == 50)
            {
                SpawnMonsters(2);
            }

            if (_turn >= 80 && SurvivorsCount == 0)
            {
                _raidMetadata.WinCondition.ProcessDefenceComplete();
            }
        }

        /// <summary>
        /// The wave budget is the difficulty-based spawn points for the location times the wave's
        /// multiplier. The wave index is clamped to the multiplier list, so with two multipliers
        /// wave 2 uses the second. The mission's victim faction and the station type are passed to
        /// the spawn.
        /// </summary>
        private void SpawnMonsters(int wave)
        {
            var mission = _missions.Get(_raidMetadata);
            var victimFaction = _factions.Get(mission.VictimFactionId);
            var station = _stations.Get(_raidMetadata.StationId);
            var locationId = _locationMetadata.LocationUniqueId;
            var maxPointsPerSpawn = Data.ProgressionDifficulty.GetMonsterSpawnPoints(
                _statistics.GetStatistic(StatisticType.TotalMissionsComplete),
                mission.LocationPlans[locationId].MonstersPointsLimit,
                _difficulty
            );

            var waves = Data.Global.DefenseMissionWavePowerMults;
            var waveIndex = Mathf.Clamp(wave, 0, waves.Count - 1);
            var wavePower = maxPointsPerSpawn * waves[waveIndex];
            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, 
                _mapGrid, _creatures,  _raidMetadata, _perkFactory, 
                station.Record.StationType, victimFaction, 
                mission, wavePower, 
                0, false, $"Defense's attackers wave {wave}");
        }
    }
}
