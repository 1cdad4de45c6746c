namespace MELLAFEN
{
	// Token: 0x020004D9 RID: 1241
	public interface ICantMoveState
	{
		// Token: 0x17000515 RID: 1301
		// (get) Token: 0x06003016 RID: 12310
		bool CantMove { get; }
	}
}
