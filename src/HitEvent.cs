using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x02000201 RID: 513
	public struct HitEvent
	{
		// Token: 0x04000EA9 RID: 3753
		public int ProjEntityId;

		// Token: 0x04000EAA RID: 3754
		public int OwnerUid;

		// Token: 0x04000EAB RID: 3755
		public float TargetDodge;

		// Token: 0x04000EAC RID: 3756
		public bool WasMiss;

		// Token: 0x04000EAD RID: 3757
		public bool WasPierced;

		// Token: 0x04000EAE RID: 3758
		public int TargetNameTagId;

		// Token: 0x04000EAF RID: 3759
		public CreatureAlliance CreatureTargetAlliance;

		// Token: 0x04000EB0 RID: 3760
		public Vector2 DangerDirection;

		// Token: 0x04000EB1 RID: 3761
		public float Delay;

		// Token: 0x04000EB2 RID: 3762
		public CellPosition HitPosition;

		// Token: 0x04000EB3 RID: 3763
		public CellPosition PreviousPosition;
	}
}
