namespace MELLAFEN
{
	// Token: 0x020004ED RID: 1261
	public interface IEffectWithView
	{
		// Token: 0x17000520 RID: 1312
		// (get) Token: 0x0600305C RID: 12380
		float ViewValue { get; }

		// Token: 0x17000521 RID: 1313
		// (get) Token: 0x0600305D RID: 12381
		EffectViewShowValueMode ShowValueMode { get; }

		// Token: 0x17000522 RID: 1314
		// (get) Token: 0x0600305E RID: 12382
		EffectViewShowValueFormat ShowValueFormat { get; }

		// Token: 0x17000523 RID: 1315
		// (get) Token: 0x0600305F RID: 12383
		bool Show { get; }

		// Token: 0x17000524 RID: 1316
		// (get) Token: 0x06003060 RID: 12384
		bool IsRedView { get; }

		// Token: 0x17000525 RID: 1317
		// (get) Token: 0x06003061 RID: 12385
		bool BlinkOnChange { get; }
	}
}
