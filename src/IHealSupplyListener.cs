namespace MELLAFEN
{
	// Token: 0x02000122 RID: 290
	public interface IHealSupplyListener
	{
		// Token: 0x06001040 RID: 4160
		void OnApplySupply(HealSupplyPanel panel, string itemId);
	}
}
