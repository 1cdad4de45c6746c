/*
 * Dungeon script for the Edith Domina boss stage. The boss is held in Stay, locked and
 * invulnerable, and the first action point on which her cell is seen sets a saved kill request.
 * The CheckBoss loop then turns her toward the player, plays her dialog and kills her. It then
 * shows Jane's reaction, spawns reinforcements at 1.5 times the location's monster point limit and
 * marks the win condition passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("StandStones", "stage3")]
    public class StandStone_stage3 : BaseDungeonScenario
    {
        private readonly string _bossClassId = "quest_edith_domina";

        [Save]
        private bool _wasBossKilled = false;
        [Save]
        private bool _shouldKillBoss = false;

        private Monster _boss;

        protected override IEnumerator ProcessScenario()
        {
            // The boss reference is needed both before the kill is requested and while it is
            // pending, so it is looked up in either case. Once the scripted death has run, nothing
            // reads _boss.
            if (!_wasBossKilled || _shouldKillBoss)
            {
                FindBoss();
            }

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
            _boss.Behaviour.SetState<Stay>();
            _boss.Behaviour.AllowTransitions = false;
            // Invulnerability keeps the player from killing her before the scripted death in
            // CheckBoss.
            _boss.CreatureData.Health.SetInvulnerability(true);

            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.standStone_stage3_greeting"));
        }

        [Checkpoint(1)]
        public IEnumerator CheckBoss()
        {
            while (true)
            {
                // _shouldKillBoss is cleared before the dialog, so the sequence runs once.
                if(_shouldKillBoss)
                {
                    _boss.ChangeDirection(_creatures.Player.CreatureData.Position);
                    _shouldKillBoss = false;
                    var portrait = Data.Portraits.GetRecord("char_edith_domina").ContentDescriptor as PortraitDescriptor;
                    string name = "monster.quest_edith_domina_female.name";
                    yield return ProcessShowTerminal(portrait, name, Localization.Get("ui.dialog.standStone_stage3_edith_encounter"));
                    // Death is forced by lifting invulnerability and setting health to 0, with the
                    // reason recorded as damage received.
                    _boss.CreatureData.Health.SetInvulnerability(false);
                    _boss.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.ReceiveDamage;
                    _boss.CreatureData.Health.Value = 0;
                    yield return new WaitForSeconds(1f);
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.standStone_stage3_edith_death_reaction"));
                    SpawnNewMonsters();
                    _raidMetadata.WinCondition.SetWinConditionPassed(true);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void SpawnNewMonsters()
        {
            var mission = _missions.Get(_raidMetadata.StationId);
            // The reinforcement budget is the location plan's monster point limit times 1.5 (40
            // becomes 60). It is spent on the StandStones_Reinforce squad for the victim faction,
            // and then every monster is made to hunt.
            float monsterPointsLimit = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit * 1.5f;
            var faction = _factions.Get(mission.VictimFactionId);
            var squadIds = new List<string>() { "StandStones_Reinforce" };

            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _perkFactory, squadIds, faction, mission, monsterPointsLimit, 0, false, "Scenario script");

            MakeAllMonstersHunt();
        }

        public override void ProcessOnActionPointProcessed()
        {
            if (!_wasBossKilled)
            {
                MapCell cell = _mapGrid.GetCell(_boss.CreatureData.Position);
                // Seeing the boss's cell sets both flags at once, so this fires on a single action
                // point; the kill itself waits for CheckBoss.
                if (cell.isSeen)
                {
                    _shouldKillBoss = true;
                    _wasBossKilled = true;
                }
            }

            base.ProcessOnActionPointProcessed();
        }
    }
}
