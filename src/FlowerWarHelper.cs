/*
 * Builds story-trigger keys, e.g. "stage1" gives "flowerWar_stage1_passed".
 */
namespace MELLAFEN
{
	public static class FlowerWarHelper
	{
		public static string PassedStoryTrigger(string stageId)
		{
			return "flowerWar_" + stageId + "_passed";
		}
	}
}
