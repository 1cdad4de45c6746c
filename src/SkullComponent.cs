/*
 * Saved evacuation flag that starts true; ForbidEvacuation clears it, and nothing here restores
 * it.
 */
namespace MELLAFEN
{
	public class SkullComponent : PickupItemComponent
	{
		public void ForbidEvacuation()
		{
			AllowEvacuation = false;
		}

		[Save]
		public bool AllowEvacuation { get; private set; } = true;
	}
}
