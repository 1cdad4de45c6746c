/*
 * Runs a timed mission in which a quest group spawned around the ritual place must be killed
 * before a turn limit runs out. Checkpoint 0 finds the first obstacle whose objective id is
 * RitualPlace and spawns one quest unit's members near it. It then sets the win condition to
 * killing monster groups, with a single stage counter for this location. Each turn change counts
 * up until the win conditions pass, and the raid fails once the limit is reached. The objective
 * text is built from the stage counters and the turns left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Counterattack", "last")]
    public class Counterattack_lastStage : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        [Save]
        private CellPosition _ritualPosition;
        [Save]
        private int _turnsPassed = 0;

        public string GetObjectiveDescription(Color highlightColor)
        {
            // Once the win conditions pass, only the generic objective line is shown.
            if (_raidMetadata.WinCondition.WinConditionsPassed)
                return Localization.Get("mission.proc_objective1");

            var mission = _missions.Get(_raidMetadata);
            string objStr = Localization.Get($"mission.{mission.StoryId}.objective0");
            objStr += "<br>";
            foreach (var pair in _raidMetadata.WinCondition.StageCounters)
            {
                string nameStr = Localization.Get("mission." + mission.StagesNameId + "." + pair.Key + ".name");
                // A counter of -1 shows "no data", 0 shows finished in white, and a positive value
                // shows the remaining count in the highlight colour.
                if (pair.Value == -1)
                    objStr += "<br>" + Localization.Get("mission.RaiderCapture_counterNoData").SafeFormat(nameStr);
                else if (pair.Value == 0)
                    objStr += "<br>" + Localization.Get("mission.RaiderCapture_counterFinished").SafeFormat(nameStr).WrapInColor(Colors.White);
                else if (pair.Value > 0)
                {
                    string value = $"{pair.Value}".WrapInColor(highlightColor);
                    objStr += "<br>" + Localization.Get("mission.RaiderCapture_counter").SafeFormat(nameStr, value);
                }
            }

            // With a limit of 30 and 12 turns passed, 18 turns are shown.
            var turnsLmt = Data.Global.CounterattackMissionDurationTurns - _turnsPassed;
            objStr += "<br>" + Localization.Get("ui.dialog.counterattack_remains").SafeFormat($" {turnsLmt} {Localization.Get("ui.label.turns")}".WrapInColor(highlightColor));
            return objStr;
        }

        public override void ProcessOnTurnChanged()
        {
            if (_raidMetadata.WinCondition.WinConditionsPassed)
                return;

            _turnsPassed++;
            // With a limit of 30, the fail fires on the 30th counted turn change.
            if (_turnsPassed >= Data.Global.CounterattackMissionDurationTurns)
            {
                CombatLogSystem.AddMessageEntry(_raidMetadata, _combatLog, "ui.combatlog.FailMissionCounterattack", Colors.Red);
                InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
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
            // The value stored as the stage counter is the number of members actually spawned, not
            // a group count.
            int monstGroups = SpawnMonsters();

            // Set win conditions
            _raidMetadata.WinCondition.WinCondition = WinCondition.KillMonsterGroups;
            _raidMetadata.WinCondition.StageCounters.Clear();
            _raidMetadata.WinCondition.StageCounters.Add(_locationMetadata.LocationCustomId, monstGroups);

            var findStr = Localization.Get("ui.dialog.counterattack_find_objective");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", findStr);
        }

        private int SpawnMonsters()
        {
            // A cell qualifies when it is reachable floor, not blocked by an object and holds no
            // creature.
            bool IsValidCell(MapCell cell)
            {
                return cell.ReachableCellFlag && cell.Type == MapCellType.Floor && !cell.IsObjBlockPass && _creatures.GetCreature(cell.X, cell.Y) == null;
            }

            var mission = _missions.Get(_raidMetadata);
            var station = _stations.Get(mission.StationId, true);
            var faction = _factions.Get(mission.VictimFactionId, true);

            // Generates one quest unit for the station type and victim faction. Its tech level is
            // the higher of the mission minimum and the faction's level plus a bonus, so minimum
            // 2, faction 3 and bonus 1 give 4.
            var units = UnitGenerationSystem.GenerateUnitsByCount(_statistics, _difficulty,
                new List<string>() { station.Record.StationType }, mission.VictimFactionId, 1,
                Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel) + Data.Global.CounterattackMonsterGroupTechLevelBonus,
                new UnitGenerationConditions() { IgnoreImmobile = true, IgnorePrevTechLevels = true, IsQuestGroup = true });

            int spawnedMonsters = 0;
            // With no unit generated nothing spawns and the counter becomes 0.
            if (units.Count == 0)
            {
                Debug.LogError($"No quest groups for mission {mission}!!!");
                return 0;
            }

            Unit unit = ListExtensions.RandomElement<Unit>(units);

            foreach (UnitMember unitMember in unit)
            {
                // Up to 1000 attempts per member. Only cells that exist on the grid but fail the
                // validity check use up an attempt.
                int num = 1000;
                bool success = false;
                CellPosition position = CellPosition.Zero;
                while (num > 0)
                {
                    // Random.Range with ints excludes the upper bound, so offsets run from -4 to
                    // 4, a 9x9 square centred on the ritual place.
                    int x = UnityEngine.Random.Range(_ritualPosition.X - 4, _ritualPosition.X + 5);
                    int y = UnityEngine.Random.Range(_ritualPosition.Y - 4, _ritualPosition.Y + 5);
                    MapCell mapCell = _mapGrid.GetCell(x, y, true);
                    if (mapCell != null)
                    {
                        if (IsValidCell(mapCell))
                        {
                            position = new CellPosition(x, y);
                            success = true;
                            break;
                        }
                        num--;
                    }
                }
                if (success)
                {
                    Monster monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, unitMember.MobClassId, position, -1, true, -1, false, unit.TechLevelLimit, -1, null, string.Empty, string.Empty, unit.FactionId);
                    monster.ConfigureAIGroup(99999);
                    monster.CreatureData.IsQuestCreature = true;
                    spawnedMonsters++;
                }
                else
                {
                    // A member that finds no cell is logged and skipped, and it is not counted.
                    Debug.LogError("Failed spawn monster " + unitMember.MobClassId + ".");
                }
            }
            return spawnedMonsters;
        }
    }
}
