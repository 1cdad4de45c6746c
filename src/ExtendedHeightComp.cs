/*
 * Saved component holding one integer, ExtendedHeight; it is set by the constructor or directly
 * and defaults to zero.
 */
namespace MELLAFEN
{
	public class ExtendedHeightComp : PickupItemComponent
	{
		public ExtendedHeightComp() { }

		public ExtendedHeightComp(int extendedHeight)
		{
			ExtendedHeight = extendedHeight;
		}

		[Save]
		public int ExtendedHeight { get; set; }
	}
}
