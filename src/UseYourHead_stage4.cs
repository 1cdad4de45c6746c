/*
 * Runs one scripted stage as coroutines keyed by checkpoint number. The first waits until the
 * quest part is on a seen cell, then plays two dialogues. The second switches the win condition to
 * collecting those parts and spawns extra monsters that are set to hunt.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Scenario("UseYourHead", "stage4")]
    public class UseYourHead_stage4 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        private IEnumerator FirstStage()
        {
            MapCell loot;
            // Polls once per frame. Player death also ends the loop and is checked again below, so
            // the dialogues are skipped.
            while (!_creatures.Player.CreatureData.Health.Dead)
            {
                loot = FindItem("quest_dislocatorDetal");
                if (loot != null && loot.isSeen)
                {
                    break;
                }
                yield return null;
            }

            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            // Each yield return waits for its dialogue coroutine, so the two terminals appear one
            // after the other.
            yield return ProcessShowTerminal(Data.EipschwitzPortrait, "ui.triggerdialog.eipschwitz", Localization.Get("ui.dialog.eipschwitz_see_dislocator_parts"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.jane_see_dislocator_parts"));
        }
        
        [Checkpoint(1)]
        private IEnumerator SecondStage()
        {
            _raidMetadata.WinCondition.WinCondition = WinCondition.ItemInInventoryById;
            _raidMetadata.WinCondition.WinConditionParameters = new List<string> {"quest_dislocatorDetal", "4"};
            // Checked right away against the player's inventory and _magnumSpaceship, so parts
            // already collected count at once.
            _raidMetadata.WinCondition.CheckItemConditions(_creatures.Player.CreatureData.Inventory, _magnumSpaceship);

            Mission mission = _missions.Get(_raidMetadata.StationId);
            // Half the normal spawn budget: if GetMonsterSpawnPoints returns 40, then 20 points
            // are spent.
            float monstersPoints = Data.ProgressionDifficulty.GetMonsterSpawnPoints(
                _statistics.GetStatistic(StatisticType.TotalMissionsComplete), mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit,
                _difficulty) * 0.5f;

            Faction faction = _factions.Get(mission.VictimFactionId);
            Station station = _stations.Get(_raidMetadata.StationId);

            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory,
                station.Record.StationType, faction, mission, monstersPoints, 0, false, "Scenario script");

            // Called after SpawnMonsters, so the monsters spawned here already exist when it runs.
            MakeAllMonstersHunt();
            yield return null;
        }
    }
}
