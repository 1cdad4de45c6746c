/*
 * In every SacredFlame stage, the raid fails with MissionFailed as soon as a killed monster is a
 * quest creature.
 */
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("SacredFlame", "any")]
    public class SacredFlame_failCondition : BaseDungeonScenario
    {
        public override void ProcessMonsterKilled(Creature creature)
        {
            if (creature.CreatureData.IsQuestCreature)
            {
                InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
            }
        }
    }
}
