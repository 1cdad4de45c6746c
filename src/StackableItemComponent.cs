/*
 * Saved stack count and limit. The sized constructor starts the stack full, with a default limit
 * of 1, and IsMax is true when Count equals Max.
 */
namespace MELLAFEN
{
	public class StackableItemComponent : PickupItemComponent
	{
		public StackableItemComponent() { }

		public StackableItemComponent(short max = 1)
		{
			Count = Max = max;
		}

		[Save]
		public short Count { get; set; }

		[Save]
		public short Max { get; set; }

		public bool IsMax => Count == Max;
	}
}
