/*
 * Runs the first stage of a dungeon in which the Rouvim monster must die before the down elevator
 * unlocks. Before the checkpoint loop starts, setup finds that monster by mob class id and blocks
 * the down elevator unless the saved kill flag is set. Checkpoint 0 plays a greeting and holds the
 * monster in place. The action-point hook then sends it to attack and hunt the player once it is
 * seen or within 4 cells. The kill hook sets the flags, unlocks the elevator and passes a story
 * trigger, and checkpoint 1 loops forever, showing a death dialog each time the comment flag is
 * raised.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IcePick", "stage1")]
    public class IcePick_stage1 : BaseDungeonScenario
    {
        private const string ROUVIM_ID = "quest_GodBuilders_reuben";
        [Save]
        private bool _rouvimKilled = false;
        [Save]
        private bool _shouldCommentRouvimKilled = false;
        [Save]
        private bool _rouvimEncountered = false;
        /// <summary>
        /// Not saved; it is looked up again each time ProcessScenario starts, and it stays null
        /// once the saved kill flag is set.
        /// </summary>
        private Monster _rouvim = null;

        protected override IEnumerator ProcessScenario()
        {
            InitializeRouvim();
            // Passing !_rouvimKilled blocks the down elevator while the monster lives and leaves
            // it open after a reload that follows the kill.
            ToggleElevatorDownBlock(!_rouvimKilled);
            return base.ProcessScenario();
        }

        private void InitializeRouvim()
        {
            if (_rouvimKilled)
            {
                return;
            }
            
            foreach (var creature in _creatures.Monsters)
            {
                if (creature.CreatureData.MobClassId == ROUVIM_ID)
                {
                    _rouvim = (Monster) creature;
                    break;
                }
            }

            if (_rouvim == null) Debug.Log("Rouvim is not found!");
        }

        public override void ProcessMonsterKilled(Creature creature)
        {
            // Ignores repeat kills and every other monster, so the story trigger is passed only
            // once.
            if (_rouvimKilled || creature.CreatureData.MobClassId != ROUVIM_ID) return;

            // The comment flag is picked up by CheckRouvim, which shows the death dialog and then
            // clears it.
            _shouldCommentRouvimKilled = true;
            _rouvimKilled = true;
            ToggleElevatorDownBlock(false);

            _storyTriggers.Pass("IcePick_rouvim_killed");
        }

        public override void ProcessOnActionPointProcessed()
        {
            if (_rouvimKilled) return;

            // Distance is taken in grid cells between the player and the monster.
            var distanceToRouvim = CellPosition.Distance(_creatures.Player.CreatureData.Position, _rouvim.CreatureData.Position);
            if (!_rouvimEncountered) // the first encountering
            {
                if (_rouvim.IsSeenByPlayer || distanceToRouvim <= 4) // Visibility is bugged for distance 1
                {
                    _rouvim.Behaviour.AllowTransitions = true;
                    _rouvim.Behaviour.SelectTarget(_creatures.Player);

                    _rouvim.Behaviour.SetState<Attack>();
                    _rouvim.Behaviour.SetEndlessHunt(true);
                    _rouvimEncountered = true;
                }
            }
        }

        [Checkpoint(0, manualIncrement: false)]
        private IEnumerator Greeting()
        {
            var portrait = Data.Portraits.GetRecord("char_rouvim").ContentDescriptor as PortraitDescriptor;
            var message = Localization.Get("ui.dialog.icepick_stage1_rouvim_greeting");
            yield return ProcessShowTerminal(portrait, "ui.triggerdialog.rouvim", message);

            if (_rouvim != null)
            {
                // Disabling transitions together with the Stay state keeps the monster in place
                // until the first encounter enables transitions again.
                _rouvim.Behaviour.AllowTransitions = false;
                _rouvim.Behaviour.SetState<Stay>();
            }
        }

        [Checkpoint(1, manualIncrement: false)]
        private IEnumerator CheckRouvim()
        {
            // Never returns, so checkpoint 1 is the last one the runner reaches, and the scenario
            // stays in this loop until it is stopped.
            while (true)
            {
                if (_shouldCommentRouvimKilled)
                {
                    var portrait = Data.Portraits.GetRecord("char_rouvim").ContentDescriptor as PortraitDescriptor;
                    var message = Localization.Get("ui.dialog.icepick_stage1_rouvim_death");
                    yield return ProcessShowTerminal(portrait, "ui.triggerdialog.rouvim", message);

                    _shouldCommentRouvimKilled = false;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
