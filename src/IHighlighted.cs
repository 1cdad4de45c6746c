namespace MELLAFEN
{
	// Token: 0x020004B0 RID: 1200
	public interface IHighlighted
	{
		// Token: 0x06002E33 RID: 11827
		void Highlight(bool val, bool isDestroyable = false);
	}
}
