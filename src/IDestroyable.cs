namespace MELLAFEN
{
	// Token: 0x020005BA RID: 1466
	public interface IDestroyable
	{
		// Token: 0x06002E92 RID: 11922
		float GetResist(string dmg);
	}
}
