namespace MELLAFEN
{
	// Token: 0x02000266 RID: 614
	public interface IItemPaletteIconListener
	{
		// Token: 0x0600253D RID: 9533
		void ItemSelected(string id);
	}
}
