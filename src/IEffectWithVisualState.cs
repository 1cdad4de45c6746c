namespace MELLAFEN
{
	// Token: 0x020004EE RID: 1262
	public interface IEffectWithVisualState
	{
		// Token: 0x17000526 RID: 1318
		// (get) Token: 0x06003062 RID: 12386
		CreatureVisualState CreatureVisualState { get; }
	}
}
