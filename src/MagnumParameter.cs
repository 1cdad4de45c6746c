namespace MELLAFEN
{
	// Token: 0x0200037A RID: 890
	public enum MagnumParameter
	{
		// Token: 0x040013E7 RID: 5095
		None,
		// Token: 0x040013E8 RID: 5096
		NewsAnalyticsDepartment,
		// Token: 0x040013E9 RID: 5097
		NDSkillChargeBonus,
		// Token: 0x040013EA RID: 5098
		NDCooldownTimeReduce,
		// Token: 0x040013EB RID: 5099
		NDRewardPointPerFloor,
		// Token: 0x040013EC RID: 5100
		NDReputationBonus,
		// Token: 0x040013ED RID: 5101
		HyperWaveScannerDepartment,
		// Token: 0x040013EE RID: 5102
		HWSCScanFloorBonus,
		// Token: 0x040013EF RID: 5103
		HWSCEnemyFloorBonus,
		// Token: 0x040013F0 RID: 5104
		HWSCItemDropScanFloorBonus,
		// Token: 0x040013F1 RID: 5105
		HWSCItemLevelDropBonus,
		// Token: 0x040013F2 RID: 5106
		WeaponStationDepartment,
		// Token: 0x040013F3 RID: 5107
		WPSTWeaponUpgradeSpeed,
		// Token: 0x040013F4 RID: 5108
		WPSTUpgradeWeaponCostReduce,
		// Token: 0x040013F5 RID: 5109
		WPSTUpgradeMoreWeapon,
		// Token: 0x040013F6 RID: 5110
		WPSTAdditGradeUpgrade,
		// Token: 0x040013F7 RID: 5111
		WPSTMaxLevelLimit,
		// Token: 0x040013F8 RID: 5112
		ArmorStationDepartment,
		// Token: 0x040013F9 RID: 5113
		ARMSTUpgradeMoreArmors,
		// Token: 0x040013FA RID: 5114
		ARMSTUpgradeSpeed,
		// Token: 0x040013FB RID: 5115
		ARMSTUpgradeArmorCostReduce,
		// Token: 0x040013FC RID: 5116
		ARMSTAdditGrade,
		// Token: 0x040013FD RID: 5117
		ARMSTMaxLevelLimit,
		// Token: 0x040013FE RID: 5118
		ProdlineDepartment,
		// Token: 0x040013FF RID: 5119
		PRLNProduceSpeed,
		// Token: 0x04001400 RID: 5120
		PRLNItemSlotCount,
		// Token: 0x04001401 RID: 5121
		PRLNQueueSlotCount,
		// Token: 0x04001402 RID: 5122
		PurgeBrigadeDepartment,
		// Token: 0x04001403 RID: 5123
		PUBGBonusResources,
		// Token: 0x04001404 RID: 5124
		PUBGBonusFoodMeds,
		// Token: 0x04001405 RID: 5125
		PUBGBonusAmmoGrenades,
		// Token: 0x04001406 RID: 5126
		PUBGBonusArmorWeapons,
		// Token: 0x04001407 RID: 5127
		StoreConstructorDepartment,
		// Token: 0x04001408 RID: 5128
		STCONDisassemblyItemsSpeed,
		// Token: 0x04001409 RID: 5129
		STCONMoreCompsOnDisassembly,
		// Token: 0x0400140A RID: 5130
		STCONAdditMDCompOnDisassembly,
		// Token: 0x0400140B RID: 5131
		MemdefragDepartment,
		// Token: 0x0400140C RID: 5132
		MEMDFfClassesToModify,
		// Token: 0x0400140D RID: 5133
		MEMDFClassUpgradeSpeed,
		// Token: 0x0400140E RID: 5134
		MEMDFPerkCountToSwitch,
		// Token: 0x0400140F RID: 5135
		MorphanalDepartment,
		// Token: 0x04001410 RID: 5136
		MORANIPactsToModify,
		// Token: 0x04001411 RID: 5137
		MORANIPactUpgradeSpeed,
		// Token: 0x04001412 RID: 5138
		MORANIPactAdditProp,
		// Token: 0x04001413 RID: 5139
		BramengineDepartment,
		// Token: 0x04001414 RID: 5140
		BRENGCooldownDuration,
		// Token: 0x04001415 RID: 5141
		BRENGTimeLimit,
		// Token: 0x04001416 RID: 5142
		BRENGPortalRadius,
		// Token: 0x04001417 RID: 5143
		BRENGStartStage,
		// Token: 0x04001418 RID: 5144
		AutonomCapsuleDepartment,
		// Token: 0x04001419 RID: 5145
		AUCAPCapsuleInventorySize,
		// Token: 0x0400141A RID: 5146
		AUCAPCapsuleRestoreSpeed,
		// Token: 0x0400141B RID: 5147
		AUCAPChargesCount,
		// Token: 0x0400141C RID: 5148
		CargoShuttleDepartment,
		// Token: 0x0400141D RID: 5149
		CGSHSTShuttleInventorySize,
		// Token: 0x0400141E RID: 5150
		TradeShuttleDepartment,
		// Token: 0x0400141F RID: 5151
		TRDSHShuttleMoveSpeed,
		// Token: 0x04001420 RID: 5152
		TRDSHValueOfShuttleItems,
		// Token: 0x04001421 RID: 5153
		TRDSHShuttleRestoreSpeed,
		// Token: 0x04001422 RID: 5154
		GenomeEditorDepartment,
		// Token: 0x04001423 RID: 5155
		GNEDOperatorUpgradeSpeed,
		// Token: 0x04001424 RID: 5156
		GNEDOperatorsToUpgrade,
		// Token: 0x04001425 RID: 5157
		TrainingCenterDepartment,
		// Token: 0x04001426 RID: 5158
		TRCNOperatorsCountLimit,
		// Token: 0x04001427 RID: 5159
		TRCNPerkUpgradeLevel,
		// Token: 0x04001428 RID: 5160
		BattleExpCondDepartment,
		// Token: 0x04001429 RID: 5161
		BTEXCRankUpgradeLimit,
		// Token: 0x0400142A RID: 5162
		BTEXCKillCountToUpgrade,
		// Token: 0x0400142B RID: 5163
		ProxyCorpDepartment,
		// Token: 0x0400142C RID: 5164
		PRCOStationProduceSpeedPercent,
		// Token: 0x0400142D RID: 5165
		PRCOAllySquad,
		// Token: 0x0400142E RID: 5166
		PRCOChangeFactionType,
		// Token: 0x0400142F RID: 5167
		PRCOPostMissionBonusMult,
		// Token: 0x04001430 RID: 5168
		AugmentStationDepartment,
		// Token: 0x04001431 RID: 5169
		AGSTImplantGainChanceOnAmp,
		// Token: 0x04001432 RID: 5170
		AGSTNoHealthDebuff,
		// Token: 0x04001433 RID: 5171
		AGSTDropAugsOnAmp,
		// Token: 0x04001434 RID: 5172
		AGSTQuasiAugs
	}
}
