/*
 * Tracks whether the player carries the "quest_redChip" item and keeps the elevators blocked until
 * it is held. ProcessScenario hooks the backpack store and slot events while the level is
 * incomplete, applies the elevator block and finds the "ustas_room" trigger. The checkpoints then
 * place a zero-health agent there and play Jane's dialogs on reaching the room and on taking the
 * chip. They finish once the player stands near the down elevator with the chip. The inventory
 * handlers write the chip flag, and the polling coroutines read it.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Manifesto", "stage1")]
    public class Manifesto_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// _isChipObtained mirrors chip possession; _isLevelComplete stops the handlers from being
        /// re-attached once the chip has reached the elevator.
        /// </summary>
        [Save] private bool _isChipObtained;
        [Save] private bool _isLevelComplete;
        
        private TriggerCell _ustasRoom;
        
        protected override IEnumerator ProcessScenario()
        {
            if (!_isLevelComplete)
            {
                _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemAdded += OnItemAdded;
                _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemRemoved += OnItemRemoved;
                _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemSwitched += CheckRedChipState;
                _creatures.Player.CreatureData.Inventory.BackpackSlot.OnItemRemoved += OnBackpackItemRemoved;
            }
            
            // Elevators stay blocked while no chip is held, so their state is restored from the
            // saved flag on each start.
            ToggleElevatorsBlock(!_isChipObtained);
            InitializeTriggers();
            foreach (var trigger in _triggers)
            {
                if (trigger.triggerId == "ustas_room")
                {
                    _ustasRoom = trigger;
                }
            }

            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator Arrival()
        {
            var missionData = _missions.Get(_raidMetadata);
            var victim = _factions.Get(missionData.VictimFactionId);
            // The tech level is the larger of the mission minimum and the victim's current level;
            // for example, 2 and 4 give 4.
            var agent = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController,
                "quest_cresist_agent", _ustasRoom.MapObstacle.pos, factionId: victim.Id, techLevelLimit: Mathf.Max(missionData.MinTechLevel, victim.CurrentTechLevel));
            // The agent is placed at the trigger's position with its health set to zero.
            agent.CreatureData.Health.Value = 0;
            
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.manifesto_jane_on_arrive"));
        }

        [Checkpoint(1)]
        private IEnumerator UstasRoom()
        {
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }

                // Polls once per frame until the player is within the trigger's radius. The dialog
                // then plays once and the coroutine ends; it also ends silently if the player
                // dies.
                if (CellPosition.Distance(_creatures.Player.CreatureData.Position, _ustasRoom.MapObstacle.pos) <= _ustasRoom.radius)
                {
                    yield return ProcessShowTerminal(
                        Data.JanePortrait,
                        "ui.triggerdialog.jane",
                        Localization.Get("ui.dialog.manifesto_jane_ustas_found"));
                    yield break;
                }

                yield return null;
            }
        }

        [Checkpoint(2)]
        private IEnumerator RedChipTaken()
        {
            while (!_isChipObtained)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.manifesto_jane_chip_taken"));
        }

        [Checkpoint(3)]
        private IEnumerator WaitForLiftAndChip()
        {
            InteractElevator elevator = null;
            // Uses the first elevator for which IsElevatorGoesDown returns true.
            foreach (var ov in _mapObstacles.Elevators)
            {
                if (ov.IsElevatorGoesDown())
                {
                    elevator = ov;
                    break;
                }
            }

            if (elevator == null)
            {
                Debug.LogError("Elevator doesn't exist!");
                yield break;
            }

            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }

                // Completion needs both a distance of 4 or less and the chip. The handlers are
                // then removed and _isLevelComplete is set, so later starts skip subscribing.
                if (CellPosition.Distance(_creatures.Player.CreatureData.Position, elevator.MapObstacle.pos) <= 4 && _isChipObtained)
                {
                    Unsubscribe();
                    _isLevelComplete = true;
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        
        private void OnItemAdded(BasePickupItem item)
        {
            CheckRedChipState(item, true);
        }
        
        private void OnItemRemoved(BasePickupItem item)
        {
            CheckRedChipState(item, false);
        }
        
        private void OnBackpackItemRemoved(BasePickupItem item)
        {
            CheckRedChipState(item, false, true);
        }
        /// <summary>
        /// Swap handler: it does nothing unless either item is the red chip. It then re-reads
        /// possession from the whole inventory instead of inferring it from the swap direction.
        /// </summary>
        private void CheckRedChipState(BasePickupItem cursorItem, BasePickupItem targetItem)
        {
            if (!IsItemARedChip(cursorItem) && !IsItemARedChip(targetItem))
            {
                return;
            }

            _isChipObtained = IsPlayerHasItem("quest_redChip");
            ToggleElevatorsBlock(!_isChipObtained);
        }

        private void CheckRedChipState(BasePickupItem item, bool isAdded, bool isBackpackSwitched = false)
        {
            // A removal from the backpack slot, before the "Manifesto_stage1_complete" story
            // trigger has passed, re-reads possession from the inventory. Otherwise only a red
            // chip changes the flag, which is set to isAdded. Any other item returns early without
            // touching the elevators.
            if (isBackpackSwitched && !_storyTriggers.IsPassed("Manifesto_stage1_complete"))
            {
                _isChipObtained = IsPlayerHasItem("quest_redChip");
            }
            else if (IsItemARedChip(item))
            {
                _isChipObtained = isAdded;
            }
            else
            {
                return;
            }

            ToggleElevatorsBlock(!_isChipObtained);
        }

        private bool IsItemARedChip(BasePickupItem item)
        {
            return item.Id == "quest_redChip";
        }

        private void OnDestroy()
        {
            // Unsubscribe dereferences the player, so it is skipped when there is no player.
            if (_creatures.Player == null)
            {
                return;
            }

            Unsubscribe();
        }

        private void Unsubscribe()
        {
            _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemAdded -= OnItemAdded;
            _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemRemoved -= OnItemRemoved;
            _creatures.Player.CreatureData.Inventory.BackpackStore.OnItemSwitched -= CheckRedChipState;
            _creatures.Player.CreatureData.Inventory.BackpackSlot.OnItemRemoved -= OnBackpackItemRemoved;
        }
    }
}
