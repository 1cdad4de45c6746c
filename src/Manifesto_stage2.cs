/*
 * Marks stage 1 complete, then spawns two elite squads from the "ManifestoElites" drop list around
 * the player and waits until both are wiped out. Squad members are stored by unique id, so
 * ManageTasks can rebuild the creature lists with FillCreaturesByUniqueIds. Two coroutines each
 * re-check their squad only when the total kill count rises. On a wipe, each plays Jane's dialog
 * and sets the saved flag that ManageTasks waits for.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Manifesto", "stage2")]
    public class Manifesto_stage2 : BaseDungeonScenario
    {
        /// <summary>
        /// Kill counts are kept relative to _initialKillCount; _currentProgressKills is the last
        /// relative count the second checker has seen.
        /// </summary>
        [Save] private int _initialKillCount;
        [Save] private int _currentProgressKills;

        [Save] private List<int> _firstSquadIds = new List<int>();
        [Save] private List<int> _secondSquadIds = new List<int>();

        [Save] private bool _firstSquadKilled;
        [Save] private bool _secondSquadKilled;
        
        /// <summary>
        /// Runtime creature lists that are not marked [Save]; they are rebuilt from the saved id
        /// lists.
        /// </summary>
        private readonly List<Creature> _firstSquad = new List<Creature>();
        private readonly List<Creature> _secondSquad = new List<Creature>();

        [Checkpoint(0)]
        private IEnumerator EnteringComputerCenter()
        {
            // Passing this trigger changes how Manifesto_stage1 handles removals from the backpack
            // slot.
            _storyTriggers.Pass("Manifesto_stage1_complete");
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.manifesto_jane_computer_center"));
        }

        [Checkpoint(1)]
        private IEnumerator SpawningEliteSquads()
        {
            var missionData = _missions.Get(_raidMetadata);
            var victim = _factions.Get(missionData.VictimFactionId);
            // The tech level is the larger of the mission minimum and the victim's current level.
            var techLevel = Mathf.Max(missionData.MinTechLevel, victim.CurrentTechLevel);
            var unitDrops = Data.LocationUnitDrop.Get("ManifestoElites");
            // Both squads are drawn from the same shuffled list, so they can end up with the same
            // unit type.
            unitDrops.Shuffle();
            var unit = UnitGenerationSystem.GenerateUnit(_statistics, _difficulty, unitDrops.RandomElement(), victim.Id, techLevel);

            foreach (var m in SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _creatures.Player.CreatureData.Position, unit, 2, 2, 10, 0, true, "Scenario script (Elite squad №1)"))
            {
                _firstSquadIds.Add(m.CreatureData.UniqueId);
            }
            
            var unit2 = UnitGenerationSystem.GenerateUnit(_statistics, _difficulty, unitDrops.RandomElement(), victim.Id, techLevel);
            foreach (var m in SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _creatures.Player.CreatureData.Position, unit2, 15, 1, 10, 0, true, "Scenario script (Elite squad №2)"))
            {
                _secondSquadIds.Add(m.CreatureData.UniqueId);
            }

            yield break;
        }

        [Checkpoint(2)]
        private IEnumerator ManageTasks()
        {
            StartCoroutine(CheckForFirstSquadKilled());
            StartCoroutine(CheckForSecondSquadKilled());

            // Both checkers run as independent coroutines; this checkpoint finishes only when both
            // flags are true.
            yield return new WaitUntil(() => _firstSquadKilled && _secondSquadKilled);
        }

        private IEnumerator CheckForFirstSquadKilled()
        {
            // A squad already marked killed is skipped, so its dialog is not replayed when this
            // runs again.
            if (_firstSquadKilled)
            {
                yield break;
            }
            
            CreatureSystem.FillCreaturesByUniqueIds(_firstSquadIds, _firstSquad, _creatures);

            // Starts from the saved progress. For example, with progress 3, an initial count of 0
            // and total kills rising to 5: 5 > 3, so the squad is checked and the local count
            // becomes 5.
            var firstCheckedKills = _currentProgressKills;
            while (!_firstSquadKilled)
            {
                // A squad is rechecked only when the total kill count rises; this checker keeps
                // its own count so it does not consume kills from the second checker.
                if (_statistics.GetTotalKills() - _initialKillCount > firstCheckedKills)
                {
                    firstCheckedKills = _statistics.GetTotalKills() - _initialKillCount;
                    
                    if (CheckSquadForAllDead(_firstSquad))
                    {
                        yield return ProcessShowTerminal(
                            Data.JanePortrait,
                            "ui.triggerdialog.jane",
                            Localization.Get("ui.dialog.manifesto_jane_first_elite_killed"));
                        _firstSquadKilled = true;
                    }
                }
                yield return null;
            }
        }

        private IEnumerator CheckForSecondSquadKilled()
        {
            if (_secondSquadKilled)
            {
                yield break;
            }
            
            CreatureSystem.FillCreaturesByUniqueIds(_secondSquadIds, _secondSquad, _creatures);

            while (!_secondSquadKilled)
            {
                // Same test as the first checker, but this one writes the saved
                // _currentProgressKills, which the first checker reads only once, when it starts.
                if (_statistics.GetTotalKills() - _initialKillCount > _currentProgressKills)
                {
                    _currentProgressKills = _statistics.GetTotalKills() - _initialKillCount;
                    
                    if (CheckSquadForAllDead(_secondSquad))
                    {
                        yield return ProcessShowTerminal(
                            Data.JanePortrait,
                            "ui.triggerdialog.jane",
                            Localization.Get("ui.dialog.manifesto_jane_second_elite_killed"));
                        _secondSquadKilled = true;
                    }
                }

                yield return null;
            }
        }

        private bool CheckSquadForAllDead(List<Creature> squad)
        {
            // An empty squad counts as all dead.
            foreach (var creature in squad)
            {
                if (creature.CreatureData.Health.Alive)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
