/*
 * Tracks whether the player holds the stage item by reading the win-condition flag after each
 * action point. The first pickup spawns reinforcements once and flags Ksiomara's comment. Losing
 * the item flags Jane's comment, and a later pickup is tracked again without new spawns or
 * comments. The CheckComments loop shows each comment and clears its flag after the terminal
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// The scenario plot:
    ///  when player picks up the item, Ksiomara comments on this.
    ///  then reinforcements arrive.
    ///  When the item is lost, Jane comments it.
    /// </summary>
    [Scenario("WhatIsMine", "stage2")]
    public class WhatIsMine_stage2 : BaseDungeonScenario
    {
        // Item is taken by the player
        [Save]
        private bool _itemPickedUp;

        /// <summary>
        /// Set on the first pickup and cleared by CheckComments after Ksiomara's line.
        /// </summary>
        [Save]
        private bool _shouldCommentItemPickUp;

        /// <summary>
        /// Set on each loss of the item and cleared by CheckComments after Jane's line.
        /// </summary>
        [Save]
        private bool _shouldCommentItemLost;

        /// <summary>
        /// Guards the one-time reinforcement spawn; unlike _itemPickedUp, it is never reset.
        /// </summary>
        [Save]
        private bool _spawnMonsters;

        [Checkpoint(0)]
        private IEnumerator Greeting()
        {
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.whatIsMine_stage2_greeting"));
        }

        [Checkpoint(1)]
        private IEnumerator CheckComments()
        {
            while(true)
            {
                // Both comments can show in the same pass, with the pickup comment first.
                if (_shouldCommentItemPickUp)
                {
                    yield return ProcessShowTerminal(Data.KsiomaraPortrait, "ui.triggerdialog.ksiomara", Localization.Get("ui.dialog.whatIsMine_stage2_item_picked"));
                    _shouldCommentItemPickUp = false;
                }
                if (_shouldCommentItemLost)
                {
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.whatIsMine_stage2_item_lost"));
                    _shouldCommentItemLost = false;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public override void ProcessOnActionPointProcessed()
        {
            base.ProcessOnActionPointProcessed();
            // The item counts as held exactly while the win-condition flag is true.
            var hasItem = _raidMetadata.WinCondition.WinConditionsPassed;
            if (!_itemPickedUp && hasItem)
            {
                _itemPickedUp = true;
                if (!_spawnMonsters)
                {
                    _spawnMonsters = true;
                    _shouldCommentItemPickUp = true;

                    var mission = _missions.Get(_raidMetadata.StationId);
                    // The budget is half the location plan's monster point limit (40 gives 20) and
                    // goes to the WhatIsMine_Reinforce squad for the victim faction.
                    float monsterPointsLimit = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit * 0.5f;
                    var faction = _factions.Get(mission.VictimFactionId);
                    var squadIds = new List<string>() { "WhatIsMine_Reinforce" };

                    SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory, squadIds, faction, mission, monsterPointsLimit, 0, false, "Scenario script");

                    MakeAllMonstersHunt();
                }
            }
            // Dropping the item after a pickup resets tracking and flags Jane's line; picking it
            // up again arms the pickup check once more.
            if (_itemPickedUp && !hasItem)
            {
                _itemPickedUp = false;
                _shouldCommentItemLost = true;
            }
        }
    }
}
