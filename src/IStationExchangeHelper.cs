namespace MELLAFEN
{
	// Token: 0x020004E1 RID: 1249
	public interface IStationExchangeHelper
	{
		// Token: 0x1700051A RID: 1306
		// (get) Token: 0x060033E9 RID: 13289
		ItemStorage ActiveStorage { get; }
	}
}
