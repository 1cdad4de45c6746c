namespace MELLAFEN
{
	// Token: 0x02000259 RID: 601
	public interface ISimpleBrushSelectedListener
	{
		// Token: 0x0600249B RID: 9371
		void SimpleBrushSelected(SimpleBrushIcon brushIcon);
	}
}
