namespace MELLAFEN
{
	// Token: 0x020006CB RID: 1739
	public interface IAIEvent
	{
		// Token: 0x170007AA RID: 1962
		// (get) Token: 0x06003506 RID: 13574
		AIEventType EventType { get; }
	}
}
