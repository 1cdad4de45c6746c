/*
 * If a quest creature dies before PORTAL_OPENED is passed, a red escort-failure line is logged and
 * the raid fails with MissionFailed.
 */
namespace MELLAFEN
{
	[Scenario("InterplanLove", "stage1")]
	public class InterplanLove_stage1_failCondition : BaseDungeonScenario
	{
		public override void ProcessMonsterKilled(Creature creature)
		{
			if (creature.CreatureData.IsQuestCreature && !_storyTriggers.IsPassed(InterplanStoryTriggers.PORTAL_OPENED))
			{
				CombatLogSystem.AddMessageEntry(_raidMetadata, _combatLog, "ui.combatlog.FailMissionEscort", Colors.Red);
				InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
			}
		} 
	}
}
