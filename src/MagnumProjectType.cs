namespace MELLAFEN
{
	// Token: 0x0200037B RID: 891
	public enum MagnumProjectType
	{
		// Token: 0x0400141A RID: 5146
		None,
		// Token: 0x0400141B RID: 5147
		Weapons,
		// Token: 0x0400141C RID: 5148
		RangeWeapon,
		// Token: 0x0400141D RID: 5149
		MeleeWeapon,
		// Token: 0x0400141E RID: 5150
		Armors,
		// Token: 0x0400141F RID: 5151
		Armor,
		// Token: 0x04001420 RID: 5152
		Helmet,
		// Token: 0x04001421 RID: 5153
		Boots,
		// Token: 0x04001422 RID: 5154
		Leggings,
		// Token: 0x04001423 RID: 5155
		Mercenary,
		// Token: 0x04001424 RID: 5156
		MercenaryClass,
		// Token: 0x04001425 RID: 5157
		QuasiPact,
		// Token: 0x04001426 RID: 5158
		Augmentic
	}
}
