namespace MELLAFEN
{
	// Token: 0x02000381 RID: 897
	public enum MagnumProjectParameterType
	{
		// Token: 0x04001436 RID: 5174
		Integer,
		// Token: 0x04001437 RID: 5175
		Float,
		// Token: 0x04001438 RID: 5176
		Damage,
		// Token: 0x04001439 RID: 5177
		CritDamage,
		// Token: 0x0400143A RID: 5178
		WeaponAccuracy,
		// Token: 0x0400143B RID: 5179
		WeaponScatterAngle,
		// Token: 0x0400143C RID: 5180
		ResistBlunt,
		// Token: 0x0400143D RID: 5181
		ResistPierce,
		// Token: 0x0400143E RID: 5182
		ResistLacer,
		// Token: 0x0400143F RID: 5183
		ResistFire,
		// Token: 0x04001440 RID: 5184
		ResistBeam,
		// Token: 0x04001441 RID: 5185
		ResistShock,
		// Token: 0x04001442 RID: 5186
		ResistPoison,
		// Token: 0x04001443 RID: 5187
		ResistCold,
		// Token: 0x04001444 RID: 5188
		RangeWeaponTrait,
		// Token: 0x04001445 RID: 5189
		MeleeWeaponTrait,
		// Token: 0x04001446 RID: 5190
		Talent,
		// Token: 0x04001447 RID: 5191
		Perk0,
		// Token: 0x04001448 RID: 5192
		Perk1,
		// Token: 0x04001449 RID: 5193
		Perk2,
		// Token: 0x0400144A RID: 5194
		Perk3,
		// Token: 0x0400144B RID: 5195
		Perk4,
		// Token: 0x0400144C RID: 5196
		Perk5
	}
}
