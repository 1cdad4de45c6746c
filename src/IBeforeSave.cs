namespace MELLAFEN
{
	// Token: 0x0200005E RID: 94
	public interface IBeforeSave
	{
		// Token: 0x06000570 RID: 1392
		void OnBeforeSave();
	}
}
