namespace MELLAFEN
{
	// Token: 0x02000688 RID: 1672
	public interface ISelectAbilityListener
	{
		// Token: 0x170012E0 RID: 4832
		// (get) Token: 0x060032F8 RID: 13048
		string OriginalAbility { get; }

		// Token: 0x060032F9 RID: 13049
		void AbilitySelected(string val);
	}
}
