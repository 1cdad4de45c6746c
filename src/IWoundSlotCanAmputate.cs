namespace MELLAFEN
{
	// Token: 0x02000368 RID: 872
	public interface IWoundSlotCanAmputate
	{
		// Token: 0x06002CA8 RID: 11432
		bool CanAmputate();
	}
}
