namespace MELLAFEN
{
	// Token: 0x02000163 RID: 355
	public interface ICompChunk
	{
		// Token: 0x06001384 RID: 4996
		bool Has(int entity);

		// Token: 0x06001385 RID: 4997
		void Remove(int entity);
	}
}
