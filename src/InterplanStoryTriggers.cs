/*
 * Story-trigger keys shared by the InterplanLove stage 1 and stage 2 scenarios.
 */
namespace MELLAFEN
{
	public class InterplanStoryTriggers
	{
		public const string PORTAL_OPENED = "InterplanLove_stage1_portal_opened";
		public const string FOKERMA_DEAD = "InterplanLove_stage2_fokerma_dead";
	}
}
