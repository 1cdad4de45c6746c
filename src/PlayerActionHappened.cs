/*
 * Lists three player actions plus None, which is zero and the default.
 */
namespace MELLAFEN
{
	public enum PlayerActionHappened
	{
		None,
		HandAction,
		EatOrDrink,
		DoorInteraction
	}
}
