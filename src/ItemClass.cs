namespace MELLAFEN
{
	// Token: 0x02000340 RID: 832
	public enum ItemClass
	{
		// Token: 0x040011B1 RID: 4529
		None,
		// Token: 0x040011B2 RID: 4530
		Weapon,
		// Token: 0x040011B3 RID: 4531
		ThrowableWeapon,
		// Token: 0x040011B4 RID: 4532
		Helmet,
		// Token: 0x040011B5 RID: 4533
		Armor,
		// Token: 0x040011B6 RID: 4534
		Leggings,
		// Token: 0x040011B7 RID: 4535
		Boots,
		// Token: 0x040011B8 RID: 4536
		Backpack,
		// Token: 0x040011B9 RID: 4537
		Vest,
		// Token: 0x040011BA RID: 4538
		Ammo,
		// Token: 0x040011BB RID: 4539
		Food,
		// Token: 0x040011BC RID: 4540
		Drink,
		// Token: 0x040011BD RID: 4541
		Alcohol,
		// Token: 0x040011BE RID: 4542
		Pills,
		// Token: 0x040011BF RID: 4543
		Syringe,
		// Token: 0x040011C0 RID: 4544
		Medpack,
		// Token: 0x040011C1 RID: 4545
		Dressing,
		// Token: 0x040011C2 RID: 4546
		Parts,
		// Token: 0x040011C3 RID: 4547
		RepairKit,
		// Token: 0x040011C4 RID: 4548
		MilitaryBarter,
		// Token: 0x040011C5 RID: 4549
		ScienceBarter,
		// Token: 0x040011C6 RID: 4550
		IndustrialBarter,
		// Token: 0x040011C7 RID: 4551
		ValuableBarter,
		// Token: 0x040011C8 RID: 4552
		Turret,
		// Token: 0x040011C9 RID: 4553
		Cyborg,
		// Token: 0x040011CA RID: 4554
		Mine,
		// Token: 0x040011CB RID: 4555
		Grenade,
		// Token: 0x040011CC RID: 4556
		QuasiArtefact,
		// Token: 0x040011CD RID: 4557
		QuasiPact,
		// Token: 0x040011CE RID: 4558
		QuasiOrgan,
		// Token: 0x040011CF RID: 4559
		Data,
		// Token: 0x040011D0 RID: 4560
		Blueprint,
		// Token: 0x040011D1 RID: 4561
		Organ,
		// Token: 0x040011D2 RID: 4562
		QuestItem,
		// Token: 0x040011D3 RID: 4563
		BioAug,
		// Token: 0x040011D4 RID: 4564
		CyberneticAug,
		// Token: 0x040011D5 RID: 4565
		QuasiAug
	}
}
