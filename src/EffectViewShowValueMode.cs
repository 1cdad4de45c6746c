namespace MELLAFEN
{
	// Token: 0x0200021B RID: 539
	public enum EffectViewShowValueMode
	{
		// Token: 0x04000EBE RID: 3774
		ShowSum,
		// Token: 0x04000EBF RID: 3775
		ShowMax,
		// Token: 0x04000EC0 RID: 3776
		ShowMin
	}
}
