/*
 * Saved expiry state for an item: an expiry DateTime and a started flag. The parameterless
 * constructor leaves both at their defaults.
 */
using System;

namespace MELLAFEN
{
	public class ExpireComponent : PickupItemComponent
	{
		public ExpireComponent() { }

		public ExpireComponent(DateTime expireDate, bool isStarted)
		{
			this.ExpireDate = expireDate;
			this.IsStarted = isStarted;
		}

		[Save]
		public DateTime ExpireDate { get; set; }

		[Save]
		public bool IsStarted { get; set; }
	}
}
