/*
 * Drives a stage where the player must find and destroy a server computer before leaving by
 * ladder. ProcessScenario locates the computer and the ladder and hooks the computer's health
 * events. A vision check after each action point marks the computer found and makes it damageable;
 * its death breaks the up elevator, spawns a hunting resistance group and switches the raid stage
 * to "Escape". State changes only raise flags, which the CheckComments coroutine turns into
 * terminal dialogs one at a time, so an event raised mid-dialog waits for the next pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IronBroom", "stage2")]
    public class IronBroom_stage2 : BaseDungeonScenario
    {
        /// <summary>
        /// Unit set passed to SpawnSystem.SpawnMonsters for the reinforcement group.
        /// </summary>
        private const string CIV_RES_UNITS_ID = "IronBroom_CR";
        
        private readonly string _computerObjectiveId = "serverStation";
        
        /// <summary>
        /// Progress flags marked [Save]: _wasComputerFound gates the computer's invulnerability,
        /// and _wasComputerDestroyed gates both the ladder and the stage name.
        /// </summary>
        [Save] private bool _wasComputerDestroyed;
        [Save] private bool _wasComputerFound;
        
        /// <summary>
        /// Pending-dialog flags: game events set them, and CheckComments clears each one after its
        /// dialog has been shown.
        /// </summary>
        [Save] private bool _shouldCommentComputerDestroyed;
        [Save] private bool _shouldCommentComputerFound;
        [Save] private bool _shouldCommentAbandon;
        
        private MapObstacle _computerObstacle;
        private ObstacleHealth _computerHealth;
        private InterfloorLadder _ladder;

        /// <summary>
        /// This is an iterator, so its body runs when the enumerator is first advanced.
        /// Initialization must come before Subscribe, because Subscribe dereferences
        /// _computerHealth.
        /// </summary>
        protected override IEnumerator ProcessScenario()
        {
            InitializeComputer();
            InitializeLadder();
            Subscribe();

            // When the restored flag says the computer is already destroyed, the stage is forced
            // back to "Escape", because OnComputerDestroyed will not fire again.
            if (_wasComputerDestroyed)
            {
                _raidMetadata.CustomStage = "Escape";
            }

            yield return base.ProcessScenario();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _computerHealth.OnValueChanged += OnComputerHealthChanged;
        }
        
        /// <summary>
        /// Also calls ResetUseCondition on the ladder, undoing the SetUseCondition made in
        /// InitializeLadder.
        /// </summary>
        private void Unsubscribe()
        {
            _computerHealth.OnValueChanged -= OnComputerHealthChanged;
            
            if (_ladder != null)
            {
                _ladder.ResetUseCondition();
            }
        }

        private void InitializeLadder()
        {
            // Takes the first obstacle carrying an InterfloorLadder; if none exists, only an error
            // is logged and _ladder stays null.
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.TryGetComponent(out InterfloorLadder ladder))
                {
                    ladder.SetUseCondition(UseCondition);
                    _ladder = ladder;
                    return;
                }
            }
            
            Debug.LogError("Couldn't find ladder!");
        }
        
        /// <summary>
        /// Ladder gate: climbing is allowed only after the computer is destroyed, and each refused
        /// attempt queues Jane's "computer is not destroyed" dialog.
        /// </summary>
        private bool UseCondition()
        {
            if (!_wasComputerDestroyed)
            {
                _shouldCommentAbandon = true;
            }
            return _wasComputerDestroyed;
        }

        private void InitializeComputer()
        {
            // There is no break here, so if several objectives share the id, the last one wins.
            foreach (var objective in _mapObstacles.Objectives)
            {
                if (objective.ObjectiveId == _computerObjectiveId)
                {
                    _computerObstacle = objective.MapObstacle;
                    _computerHealth = objective.MapObstacle.GetComponent<ObstacleHealth>();
                }
            }
            
            if (_computerObstacle == null || _computerHealth == null)
            {
                Debug.LogError("There is no terminal on the stage");
                return;
            }
            
            // Keeps the computer invulnerable until it has been seen at least once.
            _computerHealth.SetInvulnerable(!_wasComputerFound);
        }
        
        /// <summary>
        /// Health events after destruction are ignored, so OnComputerDestroyed runs once; any
        /// change that leaves health at or below zero counts as destruction.
        /// </summary>
        private void OnComputerHealthChanged(int delta, bool stageChanged)
        {
            if (_wasComputerDestroyed)
                return;
            
            if (_computerHealth.Health <= 0)
            {
                OnComputerDestroyed();
            }
        }

        private void OnComputerDestroyed()
        {
            _shouldCommentComputerDestroyed = true;
            _wasComputerDestroyed = true;
            
            BreakElevator();
            SpawnNewMonsters();
            
            _raidMetadata.CustomStage = "Escape";

            _storyTriggers.Pass("IronBroom_computer_destroyed");
        }

        private void SpawnNewMonsters()
        {
            var missionData = _missions.Get(_raidMetadata.StationId);
            // The budget is half of the location's MonstersPointsLimit: for example, a limit of 40
            // gives 20 points for the resistance group.
            var monstersPoints = missionData.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit * 0.5f;
            var faction = _factions.Get("CResistance");
            var CRUnits = CIV_RES_UNITS_ID;

            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory, CRUnits, faction, missionData, monstersPoints, 0, false, "Scenario script");
            MakeAllMonstersHunt();
        }

        public override void ProcessOnActionPointProcessed()
        {
            base.ProcessOnActionPointProcessed();

            // The computer counts as found once any of its occupied cells is seen; null cells from
            // GetCell are skipped.
            if (_wasComputerFound == false)
            {
                var wasSeen = false;
                foreach (var position in _computerObstacle.OccupiedCells)
                {
                    var cell = _mapGrid.GetCell(position);
                    if (cell != null && cell.isSeen)
                    {
                        wasSeen = true;
                        break;
                    }
                }

                if (wasSeen)
                {
                    _wasComputerFound = true;
                    _shouldCommentComputerFound = true;
                    _computerHealth.SetInvulnerable(false);
                }
            }
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            var terminalPortrait = _factions.Get("GodBuilders").Portrait;
            string text = Localization.Get("ui.dialog.ironbroom_leah_stage2_start");
            yield return ProcessShowTerminal(
                terminalPortrait, 
                "ui.triggerdialog.leah", 
                text);
        }

        [Checkpoint(1)]
        private IEnumerator CheckComments()
        {
            // Polls once per frame and checks the three dialogs in a fixed order. Each flag is
            // cleared only after its dialog returns, so a flag raised again during that same
            // dialog is cleared along with it.
            while (true)
            {
                if (_shouldCommentComputerDestroyed)
                {
                    var terminalPortrait = _factions.Get("GodBuilders").Portrait;
                    string text = Localization.Get("ui.dialog.ironbroom_leah_on_computer_destroyed");
                    yield return ProcessShowTerminal(
                        terminalPortrait,
                        "ui.triggerdialog.leah", 
                        text);
                    _shouldCommentComputerDestroyed = false;
                }

                // Finding the computer plays two dialogs back to back: Issahar under the
                // CivilUnity portrait, then Jane.
                if (_shouldCommentComputerFound)
                {
                    var terminalPortrait = _factions.Get("CivilUnity").Portrait;
                    var issaharText = Localization.Get("ui.dialog.ironbroom_issahar_on_computer_found");
                    yield return ProcessShowTerminal(
                        terminalPortrait,
                        "ui.triggerdialog.issahar", 
                        issaharText);
                    var janePortrait = Data.JanePortrait;
                    var janeText = Localization.Get("ui.dialog.ironbroom_jane_on_computer_found");
                    yield return ProcessShowTerminal(
                        janePortrait,
                        "ui.triggerdialog.jane",
                        janeText);

                    _shouldCommentComputerFound = false;
                }

                if (_shouldCommentAbandon)
                {
                    var janePortrait = Data.JanePortrait;
                    var janeText = Localization.Get("ui.dialog.ironbroom_jane_stage2_computer_is_not_destroyed");
                    yield return ProcessShowTerminal(
                        janePortrait,
                        "ui.triggerdialog.jane",
                        janeText);
                    _shouldCommentAbandon = false;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
        
        private void BreakElevator()
        {
            // Only an existing up elevator is marked Broken; without one, nothing happens.
            if (TryGetElevatorUp(out var elevatorUp))
            {
                elevatorUp.SetState(InteractElevator.ElevatorState.Broken);
            }
        }
    }
}
