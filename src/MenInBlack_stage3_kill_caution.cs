/*
 * Cautions the player once, through Jane, the first time a non-allied creature is killed in this
 * stage. OnMonsterKilled is attached when ProcessScenario starts and detached in OnDisable, and it
 * queues each such kill. ProcessOnActionPointProcessed turns a non-empty queue into the caution
 * flag and then clears the queue. KillCheck shows the line on any frame where it finds the flag
 * set.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Scenario("MenInBlack", "stage3")]
    [UsedImplicitly]
    public class MenInBlack_stage3_kill_caution : BaseDungeonScenario
    {
        private List<CreatureData> _killedMonstersData = new List<CreatureData>();

        [Save]
        private bool _didJaneCautionPlayer;

        [Save]
        private bool _shouldSayMonsterKilled;

        protected override System.Collections.IEnumerator ProcessScenario()
        {
            Subscribe();

            yield return base.ProcessScenario();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _creatures.MonsterKilled += OnMonsterKilled;
        }

        private void Unsubscribe()
        {
            _creatures.MonsterKilled -= OnMonsterKilled;
        }

        public override void ProcessOnActionPointProcessed()
        {
            // _didJaneCautionPlayer blocks any second caution. _shouldSayMonsterKilled is also
            // marked [Save], so a caution that was queued but not yet shown is kept with it.
            if (!_didJaneCautionPlayer && _killedMonstersData.Count > 0)
            {
                _didJaneCautionPlayer = true;
                _shouldSayMonsterKilled = true;
            }

            // The queue is emptied on every action point, so kills that arrive after the caution
            // are simply dropped.
            _killedMonstersData.Clear();

            base.ProcessOnActionPointProcessed();
        }

        [Checkpoint(0, false)]
        private System.Collections.IEnumerator KillCheck()
        {
            while (true)
            {
                if (_shouldSayMonsterKilled)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_after_monster_killed");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldSayMonsterKilled = false;
                }

                yield return null;
            }
        }

        private void OnMonsterKilled(CreatureData creatureData, float delay)
        {
            if (creatureData.IsAlly(_creatures.Player.CreatureData))
            {
                return;
            }

            _killedMonstersData.Add(creatureData);
        }


    }
}
