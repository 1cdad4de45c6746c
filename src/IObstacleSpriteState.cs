using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x020004E0 RID: 1248
	public interface IObstacleSpriteState
	{
		// Token: 0x060033E8 RID: 13288
		bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer);
	}
}
