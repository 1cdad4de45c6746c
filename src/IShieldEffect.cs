namespace MELLAFEN
{
	// Token: 0x020004ED RID: 1261
	public interface IShieldEffect
	{
		// Token: 0x06003058 RID: 12376
		int ApplyDamage(int value);

		// Token: 0x06003059 RID: 12377
		void ReApplyShield(int value);
	}
}
