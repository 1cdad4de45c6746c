namespace MELLAFEN
{
	// Token: 0x02000342 RID: 834
	public enum ItemTraitType
	{
		// Token: 0x040011DB RID: 4571
		WeaponTrait,
		// Token: 0x040011DC RID: 4572
		ArmorTrait,
		// Token: 0x040011DD RID: 4573
		AmmoTrait
	}
}
