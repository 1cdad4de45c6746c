/*
 * Tracks how hostile creatures leave the fight in this stage and turns each case into dialogue.
 * ProcessScenario attaches resurrection and kill handlers, and OnDisable removes them. The
 * handlers only queue CreatureData into per-action-point lists. ProcessOnActionPointProcessed
 * drains those lists, kills revived allies and heavily shocked enemies outright, and raises
 * pending-dialogue flags. The KillCheck coroutine polls the flags every frame, shows the matching
 * Jane or Iskhahar line, and clears each flag once its dialogue is done.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("MenInBlack", "stage1")]
    [UsedImplicitly]
    public class MenInBlack_stage1 : BaseDungeonScenario
    {
        private Faction _resistanceFaction;

        /// <summary>
        /// Set when the first visible hostile is recorded as Iskhahar, so the introduction is never
        /// queued a second time.
        /// </summary>
        [Save]
        private bool _wasIskhaharIntoduced;

        /// <summary>
        /// Once true, the "monster killed" line can no longer be queued. It is also set whenever
        /// this script itself kills a resurrected ally or a stunned enemy.
        /// </summary>
        [Save]
        private bool _wasMonsterKilled;

        [Save]
        private bool _didPlayerShockEnemy;

        /// <summary>
        /// Pending-dialogue flags. ProcessOnActionPointProcessed sets them, and KillCheck resets
        /// them after the line is shown.
        /// </summary>
        private bool _shouldSayRessurectedFailure;
        private bool _shouldSayShockFailure;
        private bool _shouldSayMonsterKilled;
        private bool _shouldReactToIskhahar;

        /// <summary>
        /// Per-action-point buffers, filled by GetAllShockedEnemies and the event handlers and
        /// emptied each time ProcessOnActionPointProcessed runs.
        /// </summary>
        private List<CreatureData> _stunnedEnemies = new List<CreatureData>();
        private List<CreatureData> _ressurectedCreatureDatas = new List<CreatureData>();
        private List<CreatureData> _killedCreatureDatas = new List<CreatureData>();

        /// <summary>
        /// The hostile chosen as Iskhahar. It is compared by reference to exclude it from kill
        /// tracking, and KillCheck kills it after its line.
        /// </summary>
        private CreatureData iskhaharData;

        protected override System.Collections.IEnumerator ProcessScenario()
        {
            // This runs on the iterator's first step, so the handlers are attached before the base
            // scenario starts.
            Subscribe();

            _resistanceFaction = _factions.Get("CResistance");

            yield return base.ProcessScenario();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _creatures.CreatureResurrected += OnCreatureResurrected;
            _creatures.MonsterKilled += OnMonsterKilled;
        }

        private void Unsubscribe()
        {
            _creatures.CreatureResurrected -= OnCreatureResurrected;
            _creatures.MonsterKilled -= OnMonsterKilled;
        }

        public override void ProcessOnActionPointProcessed()
        {
            // Shocked enemies are gathered first, so an enemy that died while at shock stage 4 or
            // higher counts as stunned, not as a plain kill, in the check below.
            GetAllShockedEnemies();

            if (!_wasIskhaharIntoduced)
            {
                foreach (var monster in _creatures.Monsters)
                {
                    // The first hostile standing on a cell the player has seen becomes Iskhahar.
                    if (!monster.IsAlly(_creatures.Player) && _mapGrid.GetCell(monster.CreatureData.Position, true).isSeen)
                    {
                        _shouldReactToIskhahar = true;
                        _wasIskhaharIntoduced = true;
                        iskhaharData = monster.CreatureData;
                        break;
                    }
                }
            }

            if (!_wasMonsterKilled)
            {
                foreach (var killedCreature in _killedCreatureDatas)
                {
                    // Only a kill that is not a stunned enemy, not a resurrected creature and not
                    // Iskhahar counts.
                    if (!_stunnedEnemies.Contains(killedCreature) && !_ressurectedCreatureDatas.Contains(killedCreature) && iskhaharData != killedCreature)
                    {
                        _wasMonsterKilled = true;
                        _shouldSayMonsterKilled = true;
                        break;
                    }
                }
            }

            // Each kill is judged only in the action point in which it arrived.
            _killedCreatureDatas.Clear();

            // Every player-allied creature that came back to life is killed at once with the
            // Exploded reason, which also blocks any later "monster killed" line.
            foreach (var creatureData in _ressurectedCreatureDatas)
            {
                creatureData.Health.SetInvulnerability(false);
                creatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                creatureData.Health.Value = 0;
                _wasMonsterKilled = true;
            }

            if (_ressurectedCreatureDatas.Count > 0)
            {
                _shouldSayRessurectedFailure = true;
            }

            _ressurectedCreatureDatas.Clear();

            // Each living hostile at shock stage 4 or higher is killed with the Exploded reason.
            // The failure line is queued only on the first such kill, through the saved
            // _didPlayerShockEnemy.
            foreach (var creatureData in _stunnedEnemies)
            {
                // Ignore shocked effect on the player
                if (creatureData.UniqueId == _creatures.Player.CreatureData.UniqueId)
                {
                    continue;
                }

                var creature = _creatures.GetCreature(creatureData.UniqueId);
                if (creature == null || !creatureData.Health.Alive) // killed already
                {
                    continue;
                }

                if (creature.IsAlly(_creatures.Player))
                {
                    continue;
                }

                creature.CreatureData.Health.SetInvulnerability(false);
                creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                creature.CreatureData.Health.Value = 0;
                _wasMonsterKilled = true;
                if (!_didPlayerShockEnemy)
                {
                    _shouldSayShockFailure = true;
                    _didPlayerShockEnemy = true;
                }
            }

            _stunnedEnemies.Clear();

            base.ProcessOnTurnChanged();
        }

        [Checkpoint(0, false)]
        private System.Collections.IEnumerator EnteringStage()
        {
            string janeText = Localization.Get("ui.dialog.meninblack_jane_start");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
        }

        [Checkpoint(1, false)]
        private System.Collections.IEnumerator KillCheck()
        {
            // Checks every frame, in this fixed order. Each flag is reset only after its dialogue
            // has been shown.
            while (true)
            {
                if (_shouldSayMonsterKilled)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_after_monster_killed");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldSayMonsterKilled = false;
                }

                if (_shouldSayRessurectedFailure)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_colnode_stunned");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldSayRessurectedFailure = false;
                }

                if (_shouldSayShockFailure)
                {
                    string janeText = Localization.Get("ui.dialog.meninblack_jane_colnode_stunned");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
                    _shouldSayShockFailure = false;
                }

                if (_shouldReactToIskhahar)
                {
                    string issaharText = Localization.Get("ui.dialog.meninblack_issahar_1");
                    yield return ProcessShowTerminal(_resistanceFaction.Portrait, $"ui.triggerdialog.issahar", issaharText);

                    // Iskhahar is killed right after speaking, and a one-second pause comes before
                    // Jane's reply.
                    iskhaharData.Health.SetInvulnerability(false);
                    iskhaharData.Health.ReasonOfDeath = HealthInfo.DeathReason.ReceiveDamage;
                    iskhaharData.Health.Value = 0;

                    yield return new WaitForSeconds(1);

                    string janeText = Localization.Get("ui.dialog.meninblack_jane_to_issahar");
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);

                    _shouldReactToIskhahar = false;
                }

                yield return null;
            }
        }

        private void GetAllShockedEnemies()
        {
            foreach (var monster in _creatures.Monsters)
            {
                var shocked = StatusEffectsSystem.FindById(monster.CreatureData.EffectsController, "shockEffect");
                // Shock stage 4 is the threshold for counting a monster as stunned; weaker shocks
                // are ignored.
                if (shocked != null && shocked.Stage >= 4)
                {
                    _stunnedEnemies.Add(monster.CreatureData);
                }
            }
        }

        private void OnCreatureResurrected(CreatureData creatureData)
        {
            // Only resurrected creatures allied with the player are queued. The creature is looked
            // up by id to test the alliance.
            if (!_creatures.GetCreature(creatureData.UniqueId).IsAlly(_creatures.Player))
            {
                return;
            }

            _ressurectedCreatureDatas.Add(creatureData);
        }

        /// <summary>
        /// Deaths of allies and of Iskhahar are ignored, and the float argument is not used.
        /// </summary>
        private void OnMonsterKilled(CreatureData creatureData, float _)
        {
            if (creatureData.IsAlly(_creatures.Player.CreatureData))
            {
                return;
            }

            if (creatureData == iskhaharData)
            {
                return;
            }

            _killedCreatureDatas.Add(creatureData);
        }
    }
}
