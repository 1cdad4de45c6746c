namespace MELLAFEN
{
	// Token: 0x020004DA RID: 1242
	public interface ICanWaitState
	{
		// Token: 0x17000516 RID: 1302
		// (get) Token: 0x06003018 RID: 12312
		// (set) Token: 0x06003019 RID: 12313
		bool Wait { get; set; }
	}
}
