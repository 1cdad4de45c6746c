/*
 * Lists twenty hook points covering bootstrap, config loading, menus, dungeon and space phases,
 * resource loading and save loading. Their values run from 0 to 19 in declaration order.
 */
namespace MELLAFEN
{
	public enum ModHookType
	{
		BeforeBootstrap,
		AfterConfigsLoaded,
		AfterBootstrap,
		MainMenuStarted,
		MainMenuDestroyed,
		DungeonStarted,
		DungeonFinished,
		DungeonUpdateBeforeGameLoop,
		DungeonUpdateAfterGameLoop,
		SpaceStarted,
		SpaceFinished,
		SpaceUpdateBeforeGameLoop,
		SpaceUpdateAfterGameLoop,
		ResourcesLoad,
		BeforeSaveLoaded,
		AfterSaveLoaded,
		BeforeDungeonLoaded,
		AfterDungeonLoaded,
		BeforeSpaceLoaded,
		AfterSpaceLoaded
	}
}
