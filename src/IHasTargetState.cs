namespace MELLAFEN
{
	// Token: 0x020004DF RID: 1247
	public interface IHasTargetState
	{
		// Token: 0x17000514 RID: 1300
		// (get) Token: 0x060033E3 RID: 13283
		AiTarget CurrentTarget { get; }

		// Token: 0x17000517 RID: 1303
		// (get) Token: 0x060033E4 RID: 13284
		bool IsTargetSeen { get; }

		// Token: 0x17000518 RID: 1304
		// (get) Token: 0x060033E5 RID: 13285
		CellPosition TargetCellPos { get; }

		// Token: 0x17000519 RID: 1305
		// (get) Token: 0x060033E6 RID: 13286
		bool HasTarget { get; }

		// Token: 0x060033E7 RID: 13287
		void SelectTarget(AiTarget target);
	}
}
