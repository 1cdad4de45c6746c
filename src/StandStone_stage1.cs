/*
 * Dungeon script for a stage with a Sunlight CEO boss. The boss is held in Stay with transitions
 * off until the player first sees its cell, and is then switched to Attack on the player.
 * Elevators stay blocked until it dies. The checks run in ProcessOnActionPointProcessed, and the
 * death comment is passed through a saved flag to the CheckComments loop.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("StandStones", "stage1")]
    public class StandStone_stage1 : BaseDungeonScenario
    {
        private readonly string _bossClassId = "ceo_sun";

        [Save]
        private bool _wasBossKilled = false;
        [Save]
        private bool _shouldCommentBossKilled = false;
        [Save]
        private bool _wasBossEncountered = false;

        private Monster _boss;

        protected override IEnumerator ProcessScenario()
        {
            // The boss is only looked up while the saved flag says it is alive. Elevator blocking
            // follows the same flag, so the elevators are blocked exactly while no kill has been
            // recorded.
            if (!_wasBossKilled)
            {
                FindBoss();
            }

            ToggleElevatorsBlock(!_wasBossKilled);

            return base.ProcessScenario();
        }

        private void FindBoss()
        {
            foreach (Monster monster in _creatures.Monsters)
            {
                if (monster.CreatureData.MobClassId == _bossClassId)
                {
                    _boss = monster;
                    break;
                }
            }

            if(_boss == null)
            {
                Debug.LogError("No " + _bossClassId + " found!");
            }
        }

        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            // Pins the boss in Stay with transitions locked until ProcessOnActionPointProcessed
            // releases it into Attack.
            _boss.Behaviour.SetState<Stay>();
            _boss.Behaviour.AllowTransitions = false;

            var faction = _factions.Get("Sunlight");
            yield return ProcessShowTerminal(faction.Portrait, "monster.ceo_sun_male.name", Localization.Get("ui.dialog.standStone_stage1_greeting"));
        }

        [Checkpoint(1)]
        public IEnumerator CheckComments()
        {
            while (true)
            {
                // The flag is cleared only after the terminal closes, so the kill comment shows
                // once.
                if (_shouldCommentBossKilled)
                {
                    var faction = _factions.Get("Tezctlan");
                    yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", Localization.Get("ui.dialog.standStone_stage1_ceo_killed"));
                    _shouldCommentBossKilled = false;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        public override void ProcessOnActionPointProcessed()
        {
            // Once _wasBossKilled is set, nothing in this block runs again, so _boss is not read
            // after the kill.
            if (!_wasBossKilled)
            {
                //The player is able to play non-aggressively - meaning, never engage Ceo - by never entering the room in which Ceo casually strolls. So we want to control that:
                if (!_boss.CreatureData.Health.Alive)
                {   //when Ceo dies
                    // The comment is only flagged here; CheckComments shows it on a later frame.
                    _shouldCommentBossKilled = true;
                    _wasBossKilled = true;
                    //and open elevators, too
                    ToggleElevatorsBlock(false);
                }
                MapCell cell = _mapGrid.GetCell(_boss.CreatureData.Position);
                // Checked on each action point until the boss's cell is first seen. The encounter
                // switches the boss to Attack with the player as target, and _wasBossEncountered
                // stops it from repeating.
                if (!_wasBossEncountered && cell.isSeen)
                {  //the first time "ceo_sun" spots Player - they both have already seen each other at that point >_<; hense '&& cell.isSeen', and not only '!seen'
                    _wasBossEncountered = true;
                    _boss.Behaviour.AllowTransitions = true;
                    _boss.Behaviour.TryGetState<Attack>(out var state);
                    state.SelectTarget(_creatures.Player);
                    _boss.Behaviour.SetState<Attack>();
                }
            }

            base.ProcessOnActionPointProcessed();
        }
    }
}
