namespace MELLAFEN
{
	// Token: 0x0200029F RID: 671
	public interface IProcessable
	{
		// Token: 0x06002792 RID: 10130
		void Process(out bool interruptProcessing);
	}
}
