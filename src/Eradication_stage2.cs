/*
 * Runs Eradication stage2. ProcessScenario finds the map's Monolith, calls Broke on it and stores
 * every walkable cell of its room. On each turn change, ProcessOnTurnChanged checks those cells
 * for the player. The first time one of them holds the player, it starts EnteringMonolithRoom,
 * which shakes the camera, shows a dialog and moves the raid to the stage3 location. Checkpoint 0
 * only shows the entrance dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    [Scenario("Eradication", "stage2")]
    public class Eradication_stage2 : BaseDungeonScenario
    {
        [Save] private bool _monolithTriggered;

        /// <summary>
        /// Filled once at start with CellPosition copies, so the pooled MapCell list can be given
        /// back straight away.
        /// </summary>
        private List<CellPosition> _monolithRoomPositions = new List<CellPosition>();

        private MapObstacle _monolith;
        private Monolith _monolithComp;

        protected override IEnumerator ProcessScenario()
        {
            _monolith = _mapObstacles.Get<Monolith>();

            if (_monolith == null)
            {
                Debug.LogError("MISSING MONOLITH!!!");
                // Without a monolith, base.ProcessScenario is not entered.
                yield break;
            }

            _monolithComp = _monolith.GetComponent<Monolith>();

            _monolithComp.Broke();

            // The pooled list is borrowed and returned right after the copy, so nothing may keep a
            // reference to it.
            var roomCellsList = CollectionPool<List<MapCell>, MapCell>.Get();

            MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles, _monolith.Position, roomCellsList);

            _monolithRoomPositions.Clear();
            
            foreach (var cell in roomCellsList)
            {
                _monolithRoomPositions.Add(new CellPosition(cell.X, cell.Y));
            }
            
            CollectionPool<List<MapCell>, MapCell>.Release(roomCellsList);  
            
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            yield return ProcessShowTerminal(
                Data.UrparpPortrait,
                "ui.triggerdialog.urparp",
                Localization.Get("ui.dialog.Eradication_stage2_Urparp_entrance"));
        }

        private IEnumerator EnteringMonolithRoom()
        {
            _gameCamera.Shake(3f, 0.4f);
            // The half-second wait lets the shake play before the dialog opens.
            yield return new WaitForSeconds(0.5f);

            yield return ProcessShowTerminal(
                Data.UrparpPortrait,
                "ui.triggerdialog.urparp",
                Localization.Get("ui.dialog.Eradication_stage2_Urparp_monolith_room"));

            var nextLocation = _raidMetadata.World.GetLocationByCustomID("stage3");
            // Finishes this location and moves to the one whose custom id is stage3, with no
            // transition effect.
            InvokeLocationFinishRaid(TransitionType.None, new LocationAddress(nextLocation.UniqueInternalID, 0));
        }

        public override void ProcessOnTurnChanged()
        {
            // The room is no longer checked once the win condition has passed or the room has
            // already been entered.
            if (_raidMetadata.WinCondition.WinConditionsPassed || _monolithTriggered)
                return;

            foreach (var pos in _monolithRoomPositions)
            {
                var creature = _creatures.GetCreature(pos.X, pos.Y);
                // Only a creature of type Player triggers the room. Allies or monsters standing in
                // it do not.
                if (creature != null && creature is Player)
                {
                    _monolithTriggered = true;
                    StartCoroutine(EnteringMonolithRoom());
                }
            }
        }
    }
}
