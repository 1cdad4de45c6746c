namespace MELLAFEN
{
	// Token: 0x02000367 RID: 871
	public enum HandsGrip
	{
		// Token: 0x04001322 RID: 4898
		None,
		// Token: 0x04001323 RID: 4899
		BareHands,
		// Token: 0x04001324 RID: 4900
		MeleeOneHanded,
		// Token: 0x04001325 RID: 4901
		MeleeTwoHanded = 4,
		// Token: 0x04001326 RID: 4902
		Rifle = 8,
		// Token: 0x04001327 RID: 4903
		Pistol = 16,
		// Token: 0x04001328 RID: 4904
		Heavy = 32,
		// Token: 0x04001329 RID: 4905
		BareHandAndShield = 64,
		// Token: 0x0400132A RID: 4906
		MeleeAndShield = 128,
		// Token: 0x0400132B RID: 4907
		PistolAndShield = 256
	}
}
