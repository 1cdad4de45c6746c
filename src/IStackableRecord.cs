namespace MELLAFEN
{
	// Token: 0x02000260 RID: 608
	public interface IStackableRecord
	{
		// Token: 0x1700080B RID: 2059
		// (get) Token: 0x0600252E RID: 9518
		short MaxStack { get; }
	}
}
