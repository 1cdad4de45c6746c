/*
 * Stage 1 of SacredFlame spawns the escort quest creature at checkpoint 0, then shows Jane's
 * greeting. It records the walkable cells of the down elevator's room. On each processed action
 * point it checks whether the player stands on one of them. The first hit latches a saved flag and
 * queues a comment, which the checkpoint 1 coroutine shows. Unlike Beacon stage 1, only the
 * player's own position counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("SacredFlame", "stage1")]
    public class SacredFlame_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// Class id, spawn radius and custom action points passed to
        /// EscortModeHelper.SpawnEscortCreature.
        /// </summary>
        private const string PROMESEFS_ID = "quest_GodBuilders_prometheuths";
        private const int SPAWN_RADIUS = 3;
        private const int CUSTOM_ACTION_POINTS = 2;

        [Save] private bool _shouldCommentLiftFound = false;
        [Save] private bool _isLiftFound = false;

        /// <summary>
        /// Rebuilt from the map on each ProcessScenario; not saved.
        /// </summary>
        private readonly List<CellPosition> _liftRoomCells = new List<CellPosition>();

        protected override IEnumerator ProcessScenario()
        {
            if (!TryGetElevatorDown(out InteractElevator elevator))
            {
                Debug.LogError("No elevator down!");
            }
            
            var mapCells = new List<MapCell>();
            MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles, elevator.GetSpawnPosition(), mapCells);
            
            foreach (var cell in mapCells)
            {
                _liftRoomCells.Add(cell.Position);
            }
            
            return base.ProcessScenario();
        }
        
        public override void ProcessOnActionPointProcessed()
        {
            // After the lift is found, this returns before base.ProcessOnActionPointProcessed, so
            // the base call runs only while the lift is still unfound.
            if (_isLiftFound)
            {
                return;
            }
            
            var playerPosition = _creatures.Player.CreatureData.Position;
            foreach (var pos in _liftRoomCells)
            {
                if (playerPosition.Equals(pos))
                {
                    _isLiftFound = true;
                    _shouldCommentLiftFound = true;
                    break;
                }
            }
            
            base.ProcessOnActionPointProcessed();
        }
        
        [Checkpoint(0)]
        private IEnumerator Greeting()
        {
            // The escort is spawned before the greeting dialog opens.
            EscortModeHelper.SpawnEscortCreature(
                _creatures,
                _raidMetadata, 
                _missions, 
                _factions, 
                _mapGrid, 
                _difficulty, 
                _perkFactory, 
                _turnController,
                PROMESEFS_ID, 
                SPAWN_RADIUS, 
                CUSTOM_ACTION_POINTS, 
                false);
            
            var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_jane_start"));
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane", 
                phrase);
        }

        [Checkpoint(1)]
        private IEnumerator CheckComments()
        {
            while (true)
            {
                if (_shouldCommentLiftFound)
                {
                    var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_promesefs_stage1_lift"));
                    var portrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(portrait, "ui.triggerdialog.promesefs", phrase);
                    // Cleared after the dialog so the comment plays once.
                    _shouldCommentLiftFound = false;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
