/*
 * Saved datadisk state: an unlock id that stays empty until SetUnlockId, and an evacuation flag
 * that starts true; no member here sets it back to true.
 */
namespace MELLAFEN
{
	public class DatadiskComponent : PickupItemComponent
	{

		public void SetUnlockId(string id) 
		{
			UnlockId = id;
		}
		public void ForbidEvacuation() 
		{
			AllowEvacuation = false;
		}


		[Save]
		public string UnlockId { get; private set; } = string.Empty;
		
		[Save]
		public bool AllowEvacuation { get; private set; } = true;

	}
}
