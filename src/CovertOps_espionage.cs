/*
 * Polls every frame during the espionage procedural mission, but only after CovertOps_contact is
 * passed, before CovertOps_espionage is passed, and when the mission benefits AnCom. While the
 * player lives, it looks for the win-condition item in floor storages and swaps it for a
 * quest_hackedPcpu item, pointing the win condition at the new id. If the player dies or aborts
 * after a swap, the id is replaced by the item variant that the objective table gives for the two
 * factions and the mission's subtype variant.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Espionage", "any")]
    public class CovertOps_espionage : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        [Checkpoint(0, true)]
        private IEnumerator CheckForMissionItem()
        {
            // The coroutine ends at once unless all three story and faction conditions hold.
            if (!_storyTriggers.IsPassed("CovertOps_contact") ||
                _storyTriggers.IsPassed("CovertOps_espionage") ||
                _missions.Get(_raidMetadata).BeneficiaryFactionId != "AnCom") yield break;

            // The first win-condition parameter is the id that both the floor search and the death
            // branch work from.
            var itemId = _raidMetadata.WinCondition.WinConditionParameters[0];

            while (true)
            {
                // An aborted mission counts the same as a death here: either one ends the loop.
                if (_creatures.Player.CreatureData.Health.Dead || _creatures.Player.CreatureData.Health
                        .ReasonOfDeath == HealthInfo.DeathReason.AbortMission)
                {
                    // The id is recomputed only if a swap happened. An unswapped id is left as it
                    // is.
                    if (itemId == "quest_hackedPcpu")
                    {
                        var mission = _missions.Get(_raidMetadata);
                        var beneficiaryFaction = _factions.Get("AnCom");
                        var victimFaction = _factions.Get(mission.VictimFactionId);
                        var objective = Data.ProcMissionObjectives.Get(beneficiaryFaction.FactionType, victimFaction.FactionType);
                        // ProcSubTypeVariant is read as 1-based: variant 1 reads ItemVariants[0],
                        // and variant 3 reads ItemVariants[2].
                        var variantIndex = mission.ProcSubTypeVariant - 1;
                        itemId = objective.ItemVariants[variantIndex];

                        _raidMetadata.WinCondition.WinConditionParameters[0] = itemId;
                    }
                    
                    yield break;
                }

                // After a swap, itemId equals quest_hackedPcpu, so the search is skipped and only
                // the death check runs on later frames.
                if (itemId != "quest_hackedPcpu")
                    foreach (var item in _itemsOnFloor.Values)
                    {
                        // ContainsItem only reports that the id is present. The inner loop fetches
                        // the actual instance so that exactly that one is removed.
                        if (item.Storage.ContainsItem(itemId))
                        {
                            BasePickupItem badResearchItem = null;
                            foreach (var baseItem in item.Storage.Items)
                            {
                                if (baseItem.Id == itemId)
                                {
                                    badResearchItem = baseItem;
                                    break;
                                }
                            }

                            // This break leaves the storage loop for this frame, and the search
                            // runs again on the next frame.
                            if(badResearchItem == null) break;
                            
                            var fixedItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_hackedPcpu");
                            item.Storage.Remove(badResearchItem);
                            item.Storage.TryPutItem(fixedItem, CellPosition.Zero);
                            // Updating both the win condition and the local id stops further
                            // searching and tells the death branch that a swap happened.
                            _raidMetadata.WinCondition.WinConditionParameters[0] = fixedItem.Id;
                            itemId = fixedItem.Id;
                            break;
                        }
                    }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
