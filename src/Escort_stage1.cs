/*
 * Starts the escort mission by spawning the VIP within 3 cells of the player with 2 action points,
 * then showing the arrival message. The VIP's mob class is the first win condition parameter.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Escort", "stage1")]
    public class Escort_stage1 : BaseDungeonScenario
    {
        private const int SPAWN_RADIUS_FOR_VIP = 3;
        private const int VIP_ACTION_POINTS = 2;
        public override bool ShowGameFinishedScreen => true;

        /// <summary>
        /// Show opening messages to player
        /// </summary>
        [Checkpoint(0)]
        private IEnumerator SpawnVIPsOnStart()
        {
            var messageStr = Localization.Get("ui.dialog.escort_after_arrival");

            // Only the message lookup runs before the spawn, so the VIP exists before the terminal
            // is shown.
            EscortModeHelper.SpawnEscortCreature(
                _creatures,
                _raidMetadata,
                _missions,
                _factions,
                _mapGrid,
                _difficulty,
                _perkFactory, 
                _turnController, 
                _raidMetadata.WinCondition.WinConditionParameters[0], 
                SPAWN_RADIUS_FOR_VIP,
                VIP_ACTION_POINTS
            );

            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", messageStr);
        }
    }
}
