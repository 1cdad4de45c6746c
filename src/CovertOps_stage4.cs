/*
 * Drives CovertOps stage4. ProcessScenario finds the emp_room trigger cell before
 * base.ProcessScenario is entered. Checkpoint 0 shows the entry dialogs and switches the raid to
 * the mission's Bramfatura id, and checkpoint 1 polls every frame. While polling, it lets the
 * player use the quest_emiBurner only inside the trigger radius. Once a turretempquest monster
 * exists, it unplugs stations, jams the minimap, turns immune lights red and marks the win
 * condition passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    [Scenario("CovertOps", "stage4")]
    public class CovertOps_stage4 : BaseDungeonScenario
    {
        /// <summary>
        /// This is set in ProcessScenario, and the checkpoint 1 loop reads its position and radius
        /// on every frame.
        /// </summary>
        private TriggerCell _empRoom;
        /// <summary>
        /// Set when the quest turret appears. While it is true, the polling loop does no work and
        /// just waits.
        /// </summary>
        private bool _turretDeployed;

        protected override IEnumerator ProcessScenario()
        {
            InitializeTriggers();

            // If several triggers carry emp_room, the last one wins. If none does, _empRoom stays
            // null.
            foreach (var trigger in _triggers)
            {
                if(trigger.triggerId == "emp_room") {
                    _empRoom = trigger;
                }
            }
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringState()
        {
            var faction = _factions.Get("AnCom");

            yield return ProcessShowTerminal(
                faction.Portrait,
                $"faction.{faction.Id}.name",
                Localization.Get("ui.dialog.covertops_ancom_entering_data_center"));

            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.covertops_jane_entering_data_center"));

            // Passing CovertOps_qmorph_protection makes CovertOps_global use the mission's
            // Bramfatura id on later stages. The next line applies that id to the current raid at
            // once.
            _storyTriggers.Pass("CovertOps_qmorph_protection");

            _raidMetadata.BramfaturaId = _missions.Get(_raidMetadata).BramfaturaId;
        }

        [Checkpoint(1)]
        private IEnumerator WaitingForTargetRoom()
        {
            var playerInventory = _creatures.Player.CreatureData.Inventory;
            string itemId = "quest_emiBurner";
            // The item may not be in the backpack yet. A null result is looked up again on each
            // pass of the loop below.
            var emp = playerInventory.BackpackStore.Items.FirstOrDefault(item => item.Id == itemId);
            var isPlayerInRadius = false;
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }
                if (_turretDeployed)
                {
                    yield return null;
                    continue;
                }

                if (emp == null) emp = playerInventory.BackpackStore.Items.FirstOrDefault(item => item.Id == itemId);

                var playerPosition = _creatures.Player.CreatureData.Position;
                var empRoomPosition = _empRoom.MapObstacle.pos;
                var distanceToEmpRoom = CellPosition.Distance(playerPosition, empRoomPosition);

                // isPlayerInRadius makes the toggle fire only when the player crosses the radius.
                // For example, with radius 3, moving from distance 4 to 3 allows use once, and
                // moving back to 4 restricts it again.
                if (distanceToEmpRoom <= _empRoom.radius &&  !isPlayerInRadius)
                {
                    ToggleItemUsageRestriction(emp, true);
                    isPlayerInRadius = true;
                }
                else if (distanceToEmpRoom > _empRoom.radius && isPlayerInRadius)
                {
                    ToggleItemUsageRestriction(emp, false);
                    isPlayerInRadius = false;
                }

                // The turret counts as deployed as soon as any monster of class turretempquest
                // exists. The dialog plays before the map effects.
                if (_creatures.Monsters.Any(monster => monster.CreatureData.MobClassId == "turretempquest"))
                {
                    yield return ProcessShowTerminal(
                                Data.JanePortrait,
                                "ui.triggerdialog.jane",
                                Localization.Get("ui.dialog.covertops_jane_emp_activated"));

                    UnPlugAllInteractiveObjs();
                    JamMinimap();
                    EmergencyLightsOn();
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.JamIsDown);

                    _raidMetadata.WinCondition.WinConditionsPassed = true;
                    // Setting the flag and then breaking ends this checkpoint's polling for good.
                    _turretDeployed = true;
                    yield break;
                }

                yield return null;
            }
        }

        private void EmergencyLightsOn() {
            // Only obstacles whose LightDestroyble is immune are recoloured. Each of these is
            // expected to carry a LightMapComp, which is fetched without a null check.
            foreach (var mapObstacle in _mapObstacles.Obstacles)
            {
                var light = mapObstacle.GetComponent<LightDestroyble>();
                if (light != null && light.immune)
                {
                    var light2D = mapObstacle.GetComponent<LightMapComp>().light;

                    light2D.intensity = 0.4f;
                    // The colour is full red with green and blue at about 0.63, which gives a pale
                    // red at the lowered intensity.
                    light2D.color = new Color(1f,0.627451f, 0.627451f);
                }
            }
        }

        private void JamMinimap() {
            _raidMetadata.IsGlobalJammed = true;
        }

        private void UnPlugAllInteractiveObjs() {
            foreach (var mapObstacle in _mapObstacles.Obstacles) {
                // The null-conditional calls skip obstacles that carry neither a scanner nor a
                // heal station.
                mapObstacle.GetComponent<StationScanner>()?.UnPlug();
                mapObstacle.GetComponent<HealStation>()?.Unplug();
            }
        }
        
        /// <summary>
        /// A toggle of true means the item may be used, so IsUseRestricted is set to the inverse. A
        /// null emp is ignored, and the property is written only when it would change.
        /// </summary>
        private void ToggleItemUsageRestriction(BasePickupItem emp, bool toggle) {
            if (emp != null && emp.IsUseRestricted != !toggle)
            {
                emp.IsUseRestricted = !toggle;
            }
        }
    }
}
