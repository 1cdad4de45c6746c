/*
 * Runs an escort stage. Enemies shocked to stage 4 or higher and player-allied resurrected
 * creatures are queued by unique id and then turned into VIPs that follow the player. Evacuation
 * opens only while a living VIP is near the up-lift. ProcessScenario records the starting monster
 * count. On each action point, ProcessOnActionPointProcessed converts queued creatures, prunes
 * dead VIPs, spawns a new wave when the alive count falls below 30% of the recorded maximum, and
 * updates the win condition. It also raises flags that the CheckJanesResponse coroutine turns into
 * Jane and Iskhahar dialogue.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("MenInBlack", "last")]
    [UsedImplicitly]
    public class MenInBlack_stage3 : BaseDungeonScenario
    {
        [Save]
        private bool _isPlayerStartedStage;

        /// <summary>
        /// The value -1 means not yet measured. The count is taken on the first start and again
        /// after every respawn wave, and it is the base for the 30% threshold.
        /// </summary>
        [Save]
        private int _maxMonsterCount = -1;

        /// <summary>
        /// Unique ids of creatures already converted into escorted VIPs. Dead or missing ones are
        /// pruned on each action point.
        /// </summary>
        [Save]
        private List<int> _currentVips = new List<int>();

        /// <summary>
        /// Ids queued by the shock scan or the resurrection handler. They are converted and cleared
        /// on the next action point.
        /// </summary>
        [Save]
        private List<int> _creatureIdsToBecomeVips = new List<int>();

        [Save]
        private bool _isEscorting;

        [Save]
        private bool _didIskhaharSpeak;

        /// <summary>
        /// Pending-dialogue flags. ProcessOnActionPointProcessed raises them, and
        /// CheckJanesResponse resets them after showing the line.
        /// </summary>
        private bool _shouldJaneSpawnMonsters;
        private bool _shouldJaneStopEscort;
        private bool _shouldJaneBeginEscort;
        private bool _shouldIskhaharSpeak;

        protected override System.Collections.IEnumerator ProcessScenario()
        {
            Subscribe();

            // Only the first run takes the count; a loaded save keeps its stored maximum.
            if (_maxMonsterCount == -1)
            {
                _maxMonsterCount = GetAliveMonstersCount();
            }

            yield return base.ProcessScenario();
        }

        public override void ProcessOnActionPointProcessed()
        {
            ProcessOnTurnChanged();

            GetAllShockedEnemies();

            var monsterCount = GetAliveMonstersCount();
            // Example: a maximum of 20 gives a threshold of 6. With 5 monsters alive a new wave
            // spawns; with exactly 6 nothing happens.
            if ((_maxMonsterCount * 0.3f) > monsterCount)
            {
                _shouldJaneSpawnMonsters = true;
                SpawnNewMonsters();
            }

            // Queued creatures that are dead or missing are skipped. Living monsters switch to the
            // player's alliance, follow the player and are refilled to full health. A queued
            // creature that is not a Monster is cleared without being converted.
            foreach (var creatureId in _creatureIdsToBecomeVips)
            {
                var creature = _creatures.GetCreature(creatureId);
                if (creature == null || !creature.CreatureData.Health.Alive)
                {
                    continue;
                }

                if (creature is Monster monster)
                {
                    monster.CreatureData.CreatureAlliance = _creatures.Player.CreatureData.CreatureAlliance;
                    monster.Behaviour.StartFollowing(_creatures.Player);
                    monster.IsTransferable = true;
                    monster.CreatureData.IsQuestCreature = true;
                    monster.CreatureData.Health.Value = monster.CreatureData.Health.MaxValue; //do not allow him die immediately
                    _currentVips.Add(monster.CreatureData.UniqueId);
                }
            }

            _creatureIdsToBecomeVips.Clear();

            if (_currentVips.Count > 0)
            {
                // Iterates backward so that RemoveAt does not skip the entry after a removed one.
                for (var i = _currentVips.Count - 1; i >= 0; --i)
                {
                    int vipUniqueId = _currentVips[i];
                    var vipCreature = _creatures.GetCreature(vipUniqueId);
                    if (vipCreature == null || !vipCreature.CreatureData.Health.Alive)
                    {
                        _currentVips.RemoveAt(i);
                    }
                }

                // The escort starts with the first living VIP. It stops when the last VIP dies,
                // which also cancels any evacuation in progress. Each transition queues Jane's
                // line once.
                if (_currentVips.Count > 0)
                {
                    if (!_isEscorting)
                    {
                        _shouldJaneBeginEscort = true;
                        _isEscorting = true;
                    }
                }
                else
                {
                    if (_isEscorting)
                    {
                        _shouldJaneStopEscort = true;
                        _isEscorting = false;
                        _raidMetadata.WinCondition.EvacuationInProgress = false;
                    }
                }
            }

            // Iskhahar's lift line fires only once, because _didIskhaharSpeak is saved. It needs
            // an active escort and the player within 3 cells of the up-lift's spawn point; if no
            // up-lift is found, nothing happens.
            if (!_didIskhaharSpeak && _isEscorting && TryGetElevatorUp(out var elevator))
            {
                var distance = CellPosition.Distance(_creatures.Player.CreatureData.Position, elevator.GetSpawnPosition());
                if (distance <= 3)
                {
                    _shouldIskhaharSpeak = true;
                    _didIskhaharSpeak = true;
                }
            }

            TrySetWinCondition();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        [Checkpoint(0, false)]
        private System.Collections.IEnumerator EnteringStage()
        {
            if (_isPlayerStartedStage)
            {
                yield break;
            }

            string janeText = Localization.Get("ui.dialog.meninblack_stage3_jane");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
            _isPlayerStartedStage = true;
        }

        [Checkpoint(1, false)]
        private System.Collections.IEnumerator CheckJanesResponse()
        {
            // Polls every frame and shows the queued lines in this fixed order. A flag is reset
            // only after its dialogue is done.
            while (true)
            {
                if (_shouldJaneSpawnMonsters)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_stage3_after_all_killed");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldJaneSpawnMonsters = false;
                }

                if (_shouldJaneBeginEscort)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_stage3_jane_stun_1_of_3");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldJaneBeginEscort = false;
                }

                if (_shouldJaneStopEscort)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_stage3_after_all_vips_died");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldJaneStopEscort = false;
                }

                if (_shouldIskhaharSpeak)
                {
                    string issaharText = Localization.Get("ui.dialog.meninblack_stage3_back_to_lift_issahar");
                    var issaharPortrait = _factions.Get("CResistance").Portrait;
                    yield return ProcessShowTerminal(issaharPortrait, $"ui.triggerdialog.issahar", issaharText);
                    _shouldIskhaharSpeak = false;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Evacuation is allowed only while a living VIP is within 4 cells of the lift spawn point.
        /// </summary>
        private void TrySetWinCondition()
        {
            bool vipNearLift = false;
            // The condition counts as passed whenever any VIP is listed, regardless of distance.
            // The list was already pruned of the dead during this action point.
            _raidMetadata.WinCondition.SetWinConditionPassed(_currentVips.Count > 0);
            foreach (var vip in _currentVips)
            {
                var vipCreature = _creatures.GetCreature(vip);
                if (vipCreature == null || !vipCreature.CreatureData.Health.Alive)
                {
                    continue;
                }

                // If no up-lift is found, no VIP can qualify, so evacuation stays blocked.
                if (TryGetElevatorUp(out var elevator))
                {
                    const int escortCellsRadius = 4;
                    var distance = CellPosition.Distance(elevator.GetSpawnPosition(), vipCreature.CreatureData.Position);
                    if (distance <= escortCellsRadius)
                    {
                        vipNearLift = true;
                        break;
                    }
                }
            }

            _raidMetadata.WinCondition.EvacuationBlocked = !vipNearLift;
        }

        private void Subscribe()
        {
            _creatures.CreatureResurrected += OnCreatureResurrected;
        }

        private void Unsubscribe()
        {
            _creatures.CreatureResurrected -= OnCreatureResurrected;
        }

        private void GetAllShockedEnemies()
        {
            foreach (var monster in _creatures.Monsters)
            {
                var shocked = StatusEffectsSystem.FindById(monster.CreatureData.EffectsController, "shockEffect");
                var uniqId = monster.CreatureData.UniqueId;
                // A monster is queued only once: it must be shocked to stage 4 or more and must
                // not already be a VIP or already queued.
                if (shocked != null && shocked.Stage >= 4 && !_currentVips.Contains(uniqId) && !_creatureIdsToBecomeVips.Contains(uniqId))
                {
                    _creatureIdsToBecomeVips.Add(monster.CreatureData.UniqueId);
                }
            }
        }

        private void OnCreatureResurrected(CreatureData creatureData)
        {
            // Only player-allied resurrected creatures are queued as future VIPs.
            if (!_creatures.GetCreature(creatureData.UniqueId).IsAlly(_creatures.Player))
            {
                return;
            }

            _creatureIdsToBecomeVips.Add(creatureData.UniqueId);
        }

        private void SpawnNewMonsters()
        {
            var mission = _missions.Get(_raidMetadata.StationId);
            // Example: a location limit of 40 points gives a threat level of 20. The wave is drawn
            // from the location's monster tables and the mission's victim faction.
            var threatLevel = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit * 0.5f;
            var monsterFaction = _factions.Get(mission.VictimFactionId);
            var monsterTableIds = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersTableIds;

            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata,
                _perkFactory, monsterTableIds, monsterFaction, mission, threatLevel, 0, false, "Scenario script");
            MakeAllMonstersHunt();
            // Measuring again after the wave makes the next 30% threshold relative to the new
            // population.
            _maxMonsterCount = GetAliveMonstersCount();
        }
    }
}
