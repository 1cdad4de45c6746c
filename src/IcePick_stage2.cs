/*
 * Dungeon stage guarded by Simeon. He is spawned at the down elevator, which stays blocked until
 * he dies. His greeting puts him into a stay state. Each processed action point checks whether the
 * player has seen him or come within four cells, and when that happens he is switched to an
 * endless attack on the player. His death unblocks the elevator and passes the
 * IcePick_simeon_killed trigger, which stage 4 checks for its win.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IcePick", "stage2")]
    public class IcePick_stage2 : BaseDungeonScenario
    {
        /// <summary>
        /// Matched against each killed creature's mob class to recognise Simeon.
        /// </summary>
        private const string SIMEON_ID = "quest_GodBuilders_simeon";
        [Save] private bool _simeonKilled;
        [Save] private bool _shouldCommentSimeonKilled;
        /// <summary>
        /// Saved, so the switch to attack happens only once.
        /// </summary>
        [Save] private bool _simeonEncountered;

        /// <summary>
        /// Not saved; it is set only by InitializeSimeon and stays null if Simeon is already dead
        /// or the elevator is missing.
        /// </summary>
        private Monster _simeon;

        protected override IEnumerator ProcessScenario()
        {
            // ProcessScenario is not an iterator, so this spawn and the elevator block run as soon
            // as it is called, before the base enumerator is returned.
            InitializeSimeon();

            ToggleElevatorDownBlock(!_simeonKilled);

            return base.ProcessScenario();
        }

        private void InitializeSimeon()
        {
            // A dead Simeon is not spawned again after a reload.
            if (_simeonKilled)
            {
                return;
            }

            InteractElevator elevatorDown;
            TryGetElevatorDown(out elevatorDown);
            if (elevatorDown == null)
            {
                Debug.LogError("Elevator is not found!");
                return;
            }

            // Simeon appears at the down elevator's spawn position, so he stands at the exit he
            // blocks.
            var spawnPosition = elevatorDown.GetSpawnPosition();
            _simeon = CreatureSystem.SpawnMonsterFromMobClass(
                _perkFactory,
                _difficulty,
                _creatures,
                _raidMetadata,
                _turnController,
                SIMEON_ID,
                spawnPosition
            );
        }

        public override void ProcessMonsterKilled(Creature creature)
        {
            if (_simeonKilled)
            {
                return;
            }

            // Any other death is ignored.
            if (creature.CreatureData.MobClassId != SIMEON_ID)
            {
                return;
            }

            // Unblocks the elevator before the saved flag and the story trigger are set.
            ToggleElevatorDownBlock(false);
            _simeonKilled = true;
            _storyTriggers.Pass("IcePick_simeon_killed");
        }

        public override void ProcessOnActionPointProcessed()
        {
            if (_simeonKilled)
            {
                return;
            }

            // The distance is cell-based and is measured on every action point until Simeon dies.
            var distance = CellPosition.Distance(_creatures.Player.CreatureData.Position,
                _simeon.CreatureData.Position);

            if (!_simeonEncountered)
            {
                // Either being seen or being within four cells starts the fight. For example, at a
                // distance of 4 he attacks even when unseen.
                if (_simeon.IsSeenByPlayer || distance <= 4)
                {
                    // Transitions are re-enabled because Greeting turned them off.
                    _simeon.Behaviour.AllowTransitions = true;
                    _simeon.Behaviour.SelectTarget(_creatures.Player);
                    _simeon.Behaviour.SetState<Attack>();
                    _simeon.Behaviour.SetEndlessHunt(true);
                    _simeonEncountered = true;
                }
            }
        }

        [Checkpoint(0)]
        private IEnumerator Greeting()
        {
            var simeonDescriptor = Data.Portraits.GetRecord("char_simeon").ContentDescriptor as PortraitDescriptor;
            var contactMessage = Localization.Get("ui.dialog.icepick_stage2_simeon_greeting");
            yield return ProcessShowTerminal(simeonDescriptor, "ui.triggerdialog.simeon", contactMessage);
            // After the greeting he is held in a stay state with transitions locked, until the
            // encounter check releases him.
            if (_simeon != null)
            {
                _simeon.Behaviour.AllowTransitions = false;
                _simeon.Behaviour.SetState<Stay>();
            }
        }
    }
}
