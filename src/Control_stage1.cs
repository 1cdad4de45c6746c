/*
 * Runs a defend-the-objectives mission that the player completes by finding each objective and
 * surviving the wave it triggers. Checkpoint 0 records the position of every objective obstacle.
 * It deletes the jammer obstacles, refreshes the cells they held, seals the rooms that hold
 * objectives and shows the first search message. Checkpoint 1 polls every frame. A missing or
 * destroyed objective fails the raid. The first newly seen objective is added to the defended
 * list, and it triggers a message and a wave aimed at it. When no monsters are left and every
 * objective is defended, the defence is completed. Checkpoint 2 keeps failing the raid if an
 * objective is lost afterwards. The saved lists and the message flag carry this progress across
 * saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Control", "stage1")]
    public class Control_stage1 : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        [Save]
        private bool _searchMessageShowed;

        public int ObjectivesCount => _objectivePositions.Count;
        /// <summary>
        /// While a wave is alive, the newest defended objective is not counted yet. With 2 defended
        /// and monsters alive the counter reads 1/N, and once they are dead it reads 2/N.
        /// </summary>
        public int DefendedCount => (GetAliveMonstersCount() > 0 && _defenededPositions.Count > 0) ? _defenededPositions.Count - 1 : _defenededPositions.Count;

        [Save]
        private List<CellPosition> _objectivePositions = new List<CellPosition>();
        [Save]
        private List<CellPosition> _defenededPositions = new List<CellPosition>();

        public string GetObjectiveDescription(Color highlightColor)
        {
            // The text switches to the defend line while any monster is alive and to the find line
            // otherwise.
            string objStr = Localization.Get((GetAliveMonstersCount() > 0) ? "ui.dialog.control_defend_objective" : "ui.dialog.control_find_objective");
            string wrappedName = @$"{DefendedCount}/{ObjectivesCount}".WrapInColor(highlightColor);
            return @$"{objStr}<br><br>{Localization.Get("mission.Control_counter").SafeFormat(wrappedName)}";
        }

        protected override IEnumerator ProcessScenario()
        {
            // Re-applies room sealing from the saved objective positions before the checkpoints
            // run. On a fresh start the list is empty, so nothing changes here.
            MarkObjectiveRoomsUnpassable();
            return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator FindFirstObstacle()
        {
            var jammers = new List<MapObstacle>();
            var cellsInMp = new List<CellPosition>();
            foreach (var mObs in _mapObstacles.Obstacles)
            {
                // locate objectives
                if (mObs.ObjectiveObstacle != null)
                    _objectivePositions.Add(mObs.Position);
                // locate jammer
                if (mObs.Jammer != null)
                    jammers.Add(mObs);
            }
            // turn jammers into nothing
            foreach (var j in jammers)
            {
                // All jammer cells are gathered first and refreshed only after every jammer is
                // removed, so each cell's occupation is recomputed without them.
                foreach (var p in j.OccupiedCells)
                    cellsInMp.Add(p);
                _mapObstacles.Remove(j);
            }
            foreach (var p in cellsInMp)
                MapSystem.RefreshMapObstacleCellOccupation(_mapGrid, _mapObstacles, _pathfinder, p);

            // Must run after the objective positions are collected, since the sealing is driven by
            // that list.
            MarkObjectiveRoomsUnpassable();

            // Keeps the find-next message from showing until a new objective has been defended.
            _searchMessageShowed = true;
            string findStr = Localization.Get("ui.dialog.control_find_objective");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", findStr);
        }

        [Checkpoint(1)]
        private IEnumerator DefenseLoop()
        {
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                    yield break;

                bool lost = false;
                bool seen = false;
                MapObstacle seenObjective = null;

                // The !seen guard takes at most one new objective per frame. Further visible ones
                // are picked up on later frames, each with its own wave.
                foreach (var p in _objectivePositions)
                {
                    var mObs = _mapObstacles.Get<ObjectiveObstacle>(p.X, p.Y);
                    // A destroyed objective (health 0) or one that is gone from the map fails the
                    // mission immediately.
                    if (mObs == null || mObs.ObstacleHealth.Health == 0)
                    {
                        lost = true;
                        break;
                    }

                    var cell = _mapGrid.GetCell(p, true);
                    if (!seen && cell.isSeen && !_defenededPositions.Contains(p))
                    {
                        _searchMessageShowed = false;

                        _defenededPositions.Add(p);
                        seen = true;
                        seenObjective = mObs;
                    }
                }

                if (lost)
                {
                    CombatLogSystem.AddMessageEntry(_raidMetadata, _combatLog, "ui.combatlog.FailMissionControl", Colors.Red);
                    InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
                    EndScenario();
                    yield break;
                }

                if (seen)
                {
                    _searchMessageShowed = false;
                    string defStr = Localization.Get("ui.dialog.control_defend_objective");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", defStr);
                    // The wave number is the defended count, so the first discovery spawns wave 1
                    // and the third spawns wave 3.
                    SpawnMonsters(_defenededPositions.Count, seenObjective);
                }

                // The search prompt or the win is only reached once the current wave is fully
                // dead.
                if (GetAliveMonstersCount() == 0 && _defenededPositions.Count > 0)
                {
                    if (_defenededPositions.Count == _objectivePositions.Count)
                    {
                        _raidMetadata.WinCondition.ProcessDefenceComplete();
                        yield break;
                    }
                    else if (!_searchMessageShowed)
                    {
                        string findNextStr = Localization.Get("ui.dialog.control_find_next_objective");
                        findNextStr = string.Format(findNextStr);
                        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", findNextStr);
                        _searchMessageShowed = true;
                    }
                }
                // Waits one frame. The reset below then takes effect before the next pass.
                yield return null;
                seenObjective = null;
            }
        }

        [Checkpoint(2)]
        private IEnumerator AfterDefenseBeforeEvacuation()
        {
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                    yield break;

                bool lost = false;
                foreach (var p in _objectivePositions)
                {
                    var mObs = _mapObstacles.Get<ObjectiveObstacle>(p.X, p.Y);
                    if (mObs == null || mObs.ObstacleHealth.Health == 0)
                    {
                        lost = true;
                        break;
                    }
                }
                if (lost)
                {
                    CombatLogSystem.AddMessageEntry(_raidMetadata, _combatLog, "ui.combatlog.FailMissionControl", Colors.Red);
                    InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
                    EndScenario();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Marks the interior cells of every generated room that holds an objective as unreachable,
        /// leaving the corner rows and columns untouched. With corners (2,2) and (6,6), cells with
        /// x and y from 3 to 5 are marked. Cells the grid does not return are skipped.
        /// </summary>
        void MarkObjectiveRoomsUnpassable()
        {
            // some of objective can see guys through walls and see that they blocked
            // locate objective rooms and mark all cells in them as unpassable
            foreach (var room in _locationMetadata.GeneratedRooms)
            {
                var localRoom = room;
                var hasObjective = false;
                foreach (var objPos in _objectivePositions)
                {
                    if (localRoom.ContainsPos(objPos))
                    {
                        hasObjective = true;
                        break;
                    }
                }

                if (hasObjective)
                {
                    for (int x = localRoom.LeftLowerCorner.X + 1; x < localRoom.RightUpperCorner.X; ++x)
                    {
                        for (int y = localRoom.LeftLowerCorner.Y + 1; y < localRoom.RightUpperCorner.Y; ++y)
                        {
                            var cell = _mapGrid.GetCell(x, y);
                            if (cell != null)
                                cell.ReachableCellFlag = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The spawn budget is the progression spawn points for this location's limit, scaled by a
        /// per-wave multiplier. Waves past the end of the list use the last multiplier, so with 3
        /// multipliers wave 5 uses index 2.
        /// </summary>
        private void SpawnMonsters(int wave, MapObstacle objective)
        {
            var mission = _missions.Get(_raidMetadata);
            var id = _locationMetadata.LocationUniqueId;
            var faction = _factions.Get(mission.VictimFactionId, true);
            var station = _stations.Get(_raidMetadata.StationId, true);

            float amount = Data.ProgressionDifficulty.GetMonsterSpawnPoints(_statistics.GetStatistic(StatisticType.TotalMissionsComplete),
                                                                            mission.LocationPlans[id].MonstersPointsLimit,
                                                                            _difficulty);
            var mults = Data.Global.ControlMissionWavePowerMults;
            int wavePower = Mathf.Clamp(wave, 0, mults.Count - 1);
            amount *= mults[wavePower];

            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory,
                station.Record.StationType, faction, mission, amount, 0, false,
                $"Control's attackers wave {wave}");

            // Every non-allied monster in the creature list is retargeted, not just this wave's
            // spawns.
            foreach (Monster monster in _creatures.Monsters)
            {
                if (monster.IsAlly(_creatures.Player))
                    continue;
                monster.Behaviour.SelectTarget(objective);
            }
        }
    }
}
