/*
 * Runs a stage whose win requires reaching the pirate shuttle's room and dealing with a commander.
 * ProcessScenario records every walkable cell of the shuttle's room. After each action point, the
 * commander is tracked, the player's position is tested against those cells, and the win condition
 * is recomputed. EnteringStage plays Leah's opening once, then keeps polling the encounter flag to
 * show the pirate's dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IronBroom", "stage3")]
    public class IronBroom_stage3 : BaseDungeonScenario
    {
        private readonly string _shuttleObjectiveId = "pirateShuttle";
        private readonly string _commanderMobClassId = "quest_pirate_commander";
        
        private MapObstacle _pirateShuttle;
        /// <summary>
        /// Walkable cells of the room holding the shuttle. The list is filled in ProcessScenario
        /// and is not marked [Save], so it is rebuilt on every start.
        /// </summary>
        private List<CellPosition> _shuttleRoomPositions = new List<CellPosition>();
        
        [Save] private bool _didLeahContacted;
        
        [Save] private bool _wasCommanderEncountered;
        [Save] private bool _wasShuttleFound;
        [Save] private bool _wasCommanderKilled;
        
        private string _pirateId;
        /// <summary>
        /// Not marked [Save], unlike the encounter flag, so it is raised only by CheckCommander
        /// during the current run.
        /// </summary>
        private bool _shouldCommentCommanderEncountered;

        protected override IEnumerator ProcessScenario()
        {
            foreach (var objective in _mapObstacles.Objectives)
            {
                if (objective.ObjectiveId == _shuttleObjectiveId)
                {
                    _pirateShuttle = objective.MapObstacle;
                }
            }

            if (_pirateShuttle == null)
            {
                Debug.LogError("Couldn't find pirate shuttle!");
            }
            
           

            var roomCells = new List<MapCell>();
            MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles, _pirateShuttle.Position, roomCells);

            foreach (var cell in roomCells)
            {
                _shuttleRoomPositions.Add(cell.Position);
            }
            
            
            // Returning the base enumerator directly means the room lookup above runs when this
            // method is called, not when the scenario is iterated.
            return base.ProcessScenario();
        }

        public override void ProcessOnActionPointProcessed()
        {
            CheckCommander();
            CheckShuttle();
            CheckWinCondition();
        }

        private void CheckCommander()
        {
            if (_wasCommanderKilled)
            {
                return;
            }

            // Only the first monster with the commander mob class is examined. A dead one marks
            // the kill. A living one seen by the player is flagged as encountered once, its
            // localization id is kept for the dialog title, and it is set to hunt the player
            // endlessly. If no monster has that class, the loop ends and the commander counts as
            // killed.
            foreach (var creature in _creatures.Monsters)
            {
                if (creature.CreatureData.MobClassId != _commanderMobClassId)
                {
                    continue;
                }

                if (!creature.CreatureData.Health.Alive)
                {
                    _wasCommanderKilled = true;
                    return;
                }

                var cr = (Monster) creature;
                var isSeenByPlayer = cr.IsSeenByPlayer;

                if (!_wasCommanderEncountered && isSeenByPlayer)
                {
                    _wasCommanderEncountered = true;
                    _shouldCommentCommanderEncountered = true;
                    
                    _pirateId = cr.CreatureData.LocalizationId;
                    
                    cr.Behaviour.SelectTarget(_creatures.Player);
                    cr.Behaviour.SetEndlessHunt(true, true);
                }

                return;
            }

            _wasCommanderKilled = true;
        }

        private void CheckShuttle()
        {
            if (_wasShuttleFound == false)
            {
                var playerPosition = _creatures.Player.CreatureData.Position;
                foreach (var pos in _shuttleRoomPositions)
                {
                    // Passes as soon as the player stands on any cell of the shuttle room; the
                    // flag never reverts.
                    if (playerPosition.Equals(pos))
                    {
                        _wasShuttleFound = true;
                    }
                }
            }
        }

        private void CheckWinCondition()
        {
            // Example: if the commander was never seen and the player reaches the room, the result
            // is true. Once the commander is seen alive, the result turns false until it dies, so
            // a passed condition can drop back.
            _raidMetadata.WinCondition.SetWinConditionPassed((_wasCommanderKilled || _wasCommanderEncountered == false) && _wasShuttleFound);
        }

        [Checkpoint(0, true)]
        private IEnumerator EnteringStage()
        {
            // The saved flag keeps Leah's opening from repeating when this checkpoint runs again.
            if (_didLeahContacted == false)
            {
                var terminalPortrait = _factions.Get("GodBuilders").Portrait;
                string leahText = Localization.Get("ui.dialog.ironbroom_leah_stage3_start");
                yield return ProcessShowTerminal(
                    terminalPortrait, 
                    "ui.triggerdialog.leah",
                    leahText);
                
                _didLeahContacted = true;
            }

            while (true)
            {
                if (_shouldCommentCommanderEncountered)
                {
                    // The title key is built from the commander's localization id, as
                    // "monster.<id>.name".
                    var terminalPortrait = Data.Portraits.GetRecord("faction_UnchainedBelt_Expansion").ContentDescriptor as PortraitDescriptor;
                    var pirateTextID = Localization.Get("ui.dialog.ironbroom_pirate_on_shuttle_found");
                    yield return ProcessShowTerminal(
                        terminalPortrait,
                        "monster." + _pirateId + ".name", 
                        pirateTextID);
                    
                    _shouldCommentCommanderEncountered = false;
                }
                yield return null;
            }
        }
    }
}
