/*
 * Runs a defend-the-ritual mission on a turn timer. Checkpoint 0 records the first RitualPlace
 * obstacle and shows the search message. Checkpoint 1 polls each frame until that cell has been
 * seen. It then sets the found flag, shows the defend message and spawns wave 0. From then on,
 * each turn change counts up, spawning wave 1 at turn 25 and wave 2 at turn 50. The defence is
 * complete once the configured duration is reached.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Ritual", "last")]
    public class Ritual_lastStage : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        [Save]
        private CellPosition _ritualPosition;
        [Save]
        private bool _ritualPlaceFound;
        [Save]
        private int _turnsPassed = 0;

        public string GetObjectiveDescription()
        {
            if (_raidMetadata.WinCondition.WinConditionsPassed)
                return Localization.Get("mission.proc_objective1");

            var mission = _missions.Get(_raidMetadata);
            string objStr;
            if (_ritualPlaceFound)
            {
                objStr = Localization.Get("ui.dialog.ritual_defend_objective");
                // With a duration of 60 and 20 turns passed, the counter shows 40.
                var turnsLmt = Data.Global.RitualMissionDefenseDurationTurns - _turnsPassed;
                objStr += "<br><br>" + Localization.Get("mission.Defense_counter").SafeFormat(turnsLmt.ToString());
            }
            else objStr = Localization.Get($"mission.{mission.StoryId}.objective0");
            return objStr;
        }

        public override void ProcessOnTurnChanged()
        {
            // Main mission finished. No required waves.
            if (!_ritualPlaceFound || _raidMetadata.WinCondition.WinConditionsPassed)
                return;

            // Hard to predict that point, where player finish moving. So we go fake turn timer
            _turnsPassed++;
            // These wave turns are fixed and do not depend on the configured duration.
            if (_turnsPassed == 25)
            {
                SpawnMonsters(1);
            }
            if (_turnsPassed == 50)
            {
                SpawnMonsters(2);
            }
            // The early return above stops counting once the win conditions have passed.
            if (_turnsPassed >= Data.Global.RitualMissionDefenseDurationTurns)
            {
                _raidMetadata.WinCondition.ProcessDefenceComplete();
            }
        }

        [Checkpoint(0)]
        private IEnumerator FindRitual()
        {
            foreach (var mObs in _mapObstacles.Obstacles)
            {
                if (mObs.ObjectiveObstacle != null && mObs.ObjectiveObstacle.ObjectiveId == "RitualPlace")
                {
                    _ritualPosition = mObs.Position;
                    break;
                }
            }
            var findStr = Localization.Get("ui.dialog.ritual_find_objective");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", findStr);
        }

        [Checkpoint(1)]
        private IEnumerator DefenseLoop()
        {
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                    yield break;

                var cell = _mapGrid.GetCell(_ritualPosition, true);
                // The flag makes the message and the first wave happen once. The loop keeps
                // polling until the player dies.
                if (!_ritualPlaceFound && cell.isSeen)
                {
                    _ritualPlaceFound = true;
                    var defendStr = Localization.Get("ui.dialog.ritual_defend_objective");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", defendStr);
                    SpawnMonsters(0);
                }
                yield return null;
            }
        }

        private void SpawnMonsters(int wave)
        {
            var mission = _missions.Get(_raidMetadata);
            var faction = _factions.Get(mission.VictimFactionId, true);
            var station = _stations.Get(_raidMetadata.StationId, true);
            var id = _locationMetadata.LocationUniqueId;

            float amount = Data.ProgressionDifficulty.GetMonsterSpawnPoints(_statistics.GetStatistic(StatisticType.TotalMissionsComplete),
                                                                            mission.LocationPlans[id].MonstersPointsLimit,
                                                                            _difficulty);
            var mults = Data.Global.RitualMissionWavePowerMults;
            // Waves beyond the end of the multiplier list reuse the last multiplier.
            int wavePower = Mathf.Clamp(wave, 0, mults.Count - 1);
            amount *= mults[wavePower];
            // Unlike the Control waves, these add the ritual tech level bonus.
            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory,
                station.Record.StationType, faction, mission, amount,
                Data.Global.RitualMonsterGroupTechLevelBonus, true,
                "Ritual's attackers wave " + wave);
        }
    }
}
