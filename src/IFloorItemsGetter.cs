namespace MELLAFEN
{
	// Token: 0x0200038B RID: 907
	public interface IFloorItemsGetter
	{
		// Token: 0x06002C19 RID: 11289
		ItemStorage GetActualFloorItems();
	}
}
