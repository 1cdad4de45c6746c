namespace MELLAFEN
{
	// Token: 0x0200005F RID: 95
	public interface IAfterLoad
	{
		// Token: 0x06000571 RID: 1393
		void OnAfterLoad();
	}
}
