/*
 * Lists six perk kinds numbered 0 to 5; Passive, at zero, is the default.
 */
namespace MELLAFEN
{
	public enum PerkType
	{
		Passive,
		Trigger,
		Talent,
		Ultimate,
		Rank,
		ActiveImplant
	}
}
