namespace MELLAFEN
{
	// Token: 0x020004DE RID: 1246
	public interface IEffectGetter
	{
		// Token: 0x060033E0 RID: 13280
		BaseEffect First(int id);

		// Token: 0x060033E1 RID: 13281
		T First<T>() where T : BaseEffect;

		// Token: 0x060033E2 RID: 13282
		T First<T>(int id) where T : BaseEffect;
	}
}
