/*
 * Runs stage 1 of the Beacon dungeon. It records the walkable cells of the room holding the down
 * elevator. On each processed action point it checks whether the player has stepped into that
 * room, or whether a seen, living, hostile turret stands there. ProcessOnActionPointProcessed only
 * raises the saved flags. The checkpoint 1 coroutine polls them every frame, plays two terminal
 * dialogs and then blows up the turrets in the room, so the dialogs run in a coroutine and not
 * inside the turn callback. Because the flags are saved, a reload keeps both the finished
 * detection and any comment still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Beacon", "stage1")]
    public class Beacon_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// Set at detection and cleared only after both dialogs and the turret kills have run, so a
        /// comment still pending is replayed after a reload.
        /// </summary>
        [Save] private bool _shouldCommentLiftFound = false;
        /// <summary>
        /// Latches true on the first detection; from then on both scans in
        /// ProcessOnActionPointProcessed are skipped for the rest of the stage.
        /// </summary>
        [Save] private bool _wasLiftFound = false;
        
        /// <summary>
        /// Not saved: it is rebuilt from the map on every ProcessScenario run, and it serves as
        /// both the trigger area and the kill area for turrets.
        /// </summary>
        private readonly List<CellPosition> _liftRoomCells = new List<CellPosition>();

        protected override IEnumerator ProcessScenario()
        {
            if (!TryGetElevatorDown(out InteractElevator elevator))
            {
                Debug.LogError("No elevator down!");
            }
            
            var mapCells = new List<MapCell>();
            // Collects the walkable cells of the room that contains the elevator's spawn position.
            MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles,
                elevator.GetSpawnPosition(), mapCells);
            
            foreach (var cell in mapCells)
            {
                _liftRoomCells.Add(cell.Position);
            }
            
            return base.ProcessScenario();
        }

        public override void ProcessOnActionPointProcessed()
        {
            base.ProcessOnActionPointProcessed();

            // Cell positions are compared with Equals, so the player must stand exactly on one of
            // the recorded room cells.
            if (!_wasLiftFound)
            {
                var playerPosition = _creatures.Player.CreatureData.Position;

                foreach (var pos in _liftRoomCells)
                {
                    if (playerPosition.Equals(pos))
                    {
                        _wasLiftFound = true;
                        _shouldCommentLiftFound = true;
                        break;
                    }
                }

                // Second way to find the lift: a live hostile turret standing in the room counts
                // as discovery even when the player has not entered. Cells the player has not seen
                // yet are skipped, so an unseen turret never triggers it.
                if (!_wasLiftFound)
                {
                    foreach (var pos in _liftRoomCells)
                    {
                        var mapCell = _mapGrid.GetCell(pos);
                        if (mapCell == null || !mapCell.isSeen)
                        {
                            continue;
                        }

                        var monster = _creatures.GetMonster(pos.X, pos.Y);
                        // Allied, dead and non-turret monsters are ignored, and so are empty
                        // cells.
                        if (monster == null || monster.IsAlly(_creatures.Player) || !IsTurret(monster) || !monster.CreatureData.Health.Alive)
                        {
                            continue;
                        }

                        _wasLiftFound = true;
                        _shouldCommentLiftFound = true;
                        break;
                    }
                }
            }
        }
        
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var phrase = Localization.Get("ui.dialog.beacon_jane_start");
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane", 
                phrase);
        }

        [Checkpoint(1)]
        public IEnumerator LiftCheck()
        {
            // The loop never exits, so this coroutine keeps polling for as long as the scenario
            // runs.
            while (true)
            {
                if (_shouldCommentLiftFound)
                {
                    var phrase = Localization.Get("ui.dialog.beacon_promesefs_on_elevator");
                    var promesefsPortrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs")
                        .ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(
                        promesefsPortrait,
                        "ui.triggerdialog.promesefs", 
                        phrase);
                    
                    var leahPhrase = Localization.Get("ui.dialog.beacon_leah_on_elevator");
                    var leahPortrait = Data.Portraits.GetRecord("faction_GodBuilders")
                        .ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(
                        leahPortrait,
                        "ui.triggerdialog.leah", 
                        leahPhrase);
                    
                    // Turrets are destroyed only after both dialogs close. The flag is cleared
                    // afterwards, so this block runs once per detection.
                    KillTurrets();
                    _shouldCommentLiftFound = false;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Destroys every live hostile turret standing on a lift-room cell. For each one it turns
        /// invulnerability off, tags the death as an explosion, then sets health to zero. It uses
        /// the same filter as the visibility scan, but without the isSeen check.
        /// </summary>
        private void KillTurrets()
        {
            foreach (var pos in _liftRoomCells)
            {
                var monster = _creatures.GetMonster(pos.X, pos.Y);
                if (monster == null || monster.IsAlly(_creatures.Player) || !IsTurret(monster) || !monster.CreatureData.Health.Alive)
                {
                    continue;
                }

                monster.CreatureData.Health.SetInvulnerability(false);
                monster.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                monster.CreatureData.Health.Value = 0;
            }
        }

        /// <summary>
        /// A monster counts as a turret only when its body type id exactly matches one of these
        /// four strings. Any other id, including a differently spelled turret, is not matched.
        /// </summary>
        private bool IsTurret(Monster monster)
        {
            return monster.CreatureData.BodyTypeId == "empturret" ||
                monster.CreatureData.BodyTypeId == "energyturret" ||
                monster.CreatureData.BodyTypeId == "fireturret" ||
                monster.CreatureData.BodyTypeId == "turret";
        }
    }
}
