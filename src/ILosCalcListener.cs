namespace MELLAFEN
{
	// Token: 0x0200018F RID: 399
	public interface ILosCalcListener
	{
		// Token: 0x06000FDE RID: 4062
		void ProcessCell(MapCell cell);
	}
}
