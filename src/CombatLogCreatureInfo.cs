/*
 * Stores a creature's localization tag and alliance flags, each marked Save.
 */
namespace MELLAFEN
{
public struct CombatLogCreatureInfo
{
	[Save]
	public string LocalizationTag;

	[Save]
	public CreatureAlliance Alliance;
}
}
