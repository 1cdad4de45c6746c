/*
 * Re-enlists the VIP after a resurrection. It subscribes to creature resurrections when the
 * scenario starts and unsubscribes when disabled. A resurrected creature whose mob class matches
 * the first win condition parameter is reported to the win condition. If it is a monster, it gets
 * the same alliance, follow, transfer and quest setup used at spawn.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Escort", "any")]
    public class Escort_winCondition : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        protected override IEnumerator ProcessScenario()
        {
            // The subscription is made before the base scenario runs, so resurrections during its
            // checkpoints are caught.
            Subscribe();
            yield return base.ProcessScenario();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _creatures.CreatureResurrected += OnCreatureResurrected;
        }

        private void Unsubscribe()
        {
            _creatures.CreatureResurrected -= OnCreatureResurrected;
        }

        private void OnCreatureResurrected(CreatureData creatureData)
        {
            var creature = _creatures.GetCreature(creatureData.UniqueId);
            if (creature.CreatureData.MobClassId == _raidMetadata.WinCondition.WinConditionParameters[0])
            {
                _raidMetadata.WinCondition.ProcessVipRessurected();

                if (creature is Monster monster)
                {
                    monster.CreatureData.CreatureAlliance = _creatures.Player.CreatureData.CreatureAlliance;
                    monster.Behaviour.StartFollowing(_creatures.Player);
                    monster.IsTransferable = true;
                    monster.CreatureData.IsQuestCreature = true;
                }
            }
        }
    }
}
