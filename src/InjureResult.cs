namespace MELLAFEN
{
	// Token: 0x020006F3 RID: 1779
	public struct InjureResult
	{
		// Token: 0x04002AE2 RID: 10978
		public bool WasAmputation;
	}
}
