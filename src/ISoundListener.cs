using UnityEngine;

namespace MELLAFEN
{
	// Token: 0x020001E3 RID: 483
	public interface ISoundListener
	{
		// Token: 0x1700027F RID: 639
		// (get) Token: 0x06001011 RID: 4113
		Vector2 TileSize { get; }

		// Token: 0x06001012 RID: 4114
		void SoundSourceFinished(SoundSource source);
	}
}
