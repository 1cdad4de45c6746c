namespace MELLAFEN
{
	// Token: 0x0200024B RID: 587
	public struct EdgeInfo<TNode>
	{
		// Token: 0x04000FA0 RID: 4000
		public TNode From;

		// Token: 0x04000FA1 RID: 4001
		public TNode To;

		// Token: 0x04000FA2 RID: 4002
		public float Weight;

		// Token: 0x04000FA3 RID: 4003
		public int PassConditionMask;
	}
}
