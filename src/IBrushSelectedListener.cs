namespace MELLAFEN
{
	// Token: 0x02000250 RID: 592
	public interface IBrushSelectedListener
	{
		// Token: 0x06002489 RID: 9353
		void TileBrushSelected(TileBrushIcon tileBrushIcon);
	}
}
