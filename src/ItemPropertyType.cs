using System;

namespace MELLAFEN
{
	// Token: 0x0200010C RID: 268
	public enum ItemPropertyType
	{
		// Token: 0x04000A3C RID: 2620
		None,
		// Token: 0x04000A3D RID: 2621
		Condition,
		// Token: 0x04000A3E RID: 2622
		Damage,
		// Token: 0x04000A3F RID: 2623
		Accuracy,
		// Token: 0x04000A40 RID: 2624
		Range,
		// Token: 0x04000A41 RID: 2625
		AmmoCapacity,
		// Token: 0x04000A42 RID: 2626
		AmmoType,
		// Token: 0x04000A43 RID: 2627
		Capacity,
		// Token: 0x04000A44 RID: 2628
		VestSize,
		// Token: 0x04000A45 RID: 2629
		Health,
		// Token: 0x04000A46 RID: 2630
		Duration,
		// Token: 0x04000A47 RID: 2631
		CritChance,
		// Token: 0x04000A48 RID: 2632
		SightRange,
		// Token: 0x04000A49 RID: 2633
		RestoreStarvation,
		// Token: 0x04000A4A RID: 2634
		RepairsAll,
		// Token: 0x04000A4B RID: 2635
		RepairsAllArmors,
		// Token: 0x04000A4C RID: 2636
		Regenerate,
		// Token: 0x04000A4D RID: 2637
		MeleeDamage,
		// Token: 0x04000A4E RID: 2638
		IncreaseMaxHealth,
		// Token: 0x04000A4F RID: 2639
		BurningTime,
		// Token: 0x04000A50 RID: 2640
		MeleeAccuracy,
		// Token: 0x04000A51 RID: 2641
		ThrowbackChance,
		// Token: 0x04000A52 RID: 2642
		StunChance,
		// Token: 0x04000A53 RID: 2643
		StunDuration,
		// Token: 0x04000A54 RID: 2644
		BurnChance,
		// Token: 0x04000A55 RID: 2645
		PierceChance,
		// Token: 0x04000A56 RID: 2646
		BulletsPerShot,
		// Token: 0x04000A57 RID: 2647
		Resistances,
		// Token: 0x04000A58 RID: 2648
		InventorySize,
		// Token: 0x04000A59 RID: 2649
		FixationCategories,
		// Token: 0x04000A5A RID: 2650
		TriggersCannibalizm,
		// Token: 0x04000A5B RID: 2651
		ResistInfection,
		// Token: 0x04000A5C RID: 2652
		Qmorphos,
		// Token: 0x04000A5D RID: 2653
		TurnsToExplode,
		// Token: 0x04000A5E RID: 2654
		ExplosionRadius,
		// Token: 0x04000A5F RID: 2655
		DamageTypeBlunt,
		// Token: 0x04000A60 RID: 2656
		DamageTypeFire,
		// Token: 0x04000A61 RID: 2657
		DamageTypeCold,
		// Token: 0x04000A62 RID: 2658
		DamageTypePierce,
		// Token: 0x04000A63 RID: 2659
		DamageTypeInfection,
		// Token: 0x04000A64 RID: 2660
		ReloadDuration,
		// Token: 0x04000A65 RID: 2661
		FixWound,
		// Token: 0x04000A66 RID: 2662
		WoundWeight,
		// Token: 0x04000A67 RID: 2663
		GeneralActionDrugs,
		// Token: 0x04000A68 RID: 2664
		Infection,
		// Token: 0x04000A69 RID: 2665
		Repairs,
		// Token: 0x04000A6A RID: 2666
		ItemWeight,
		// Token: 0x04000A6B RID: 2667
		TotalItemsWeightMult,
		// Token: 0x04000A6C RID: 2668
		FixAllWounds,
		// Token: 0x04000A6D RID: 2669
		IncomeDamage,
		// Token: 0x04000A6E RID: 2670
		HealStatusEffect,
		// Token: 0x04000A6F RID: 2671
		HealSpecificWound,
		// Token: 0x04000A70 RID: 2672
		ThrowIsPierce,
		// Token: 0x04000A71 RID: 2673
		CannotThrow,
		// Token: 0x04000A72 RID: 2674
		ThrowAutoHit,
		// Token: 0x04000A73 RID: 2675
		ExtraThrowbackRange,
		// Token: 0x04000A74 RID: 2676
		DoAmputationOnWound,
		// Token: 0x04000A75 RID: 2677
		SplashMeleeAttack,
		// Token: 0x04000A76 RID: 2678
		BleedWoundBonusDamage,
		// Token: 0x04000A77 RID: 2679
		FractureWoundBonusDamage,
		// Token: 0x04000A78 RID: 2680
		ExploreLevel,
		// Token: 0x04000A79 RID: 2681
		ScatterAngle,
		// Token: 0x04000A7A RID: 2682
		AddServoArm,
		// Token: 0x04000A7B RID: 2683
		Silencer,
		// Token: 0x04000A7C RID: 2684
		AmmoPerShot,
		// Token: 0x04000A7D RID: 2685
		BartherResource,
		// Token: 0x04000A7E RID: 2686
		CoverAccuracy,
		// Token: 0x04000A7F RID: 2687
		SecondarySlot,
		// Token: 0x04000A80 RID: 2688
		BonusVestSlots,
		// Token: 0x04000A81 RID: 2689
		RangeCritChance,
		// Token: 0x04000A82 RID: 2690
		DodgeChance,
		// Token: 0x04000A83 RID: 2691
		SatietyDrain,
		// Token: 0x04000A84 RID: 2692
		AllResists,
		// Token: 0x04000A85 RID: 2693
		PistolAccuracy,
		// Token: 0x04000A86 RID: 2694
		MaxPainThreshold,
		// Token: 0x04000A87 RID: 2695
		AllDmgToPain,
		// Token: 0x04000A88 RID: 2696
		WoundChance,
		// Token: 0x04000A89 RID: 2697
		Pain,
		// Token: 0x04000A8A RID: 2698
		WeaponRange,
		// Token: 0x04000A8B RID: 2699
		SprintAccuracyDebuff,
		// Token: 0x04000A8C RID: 2700
		DoWoundChance,
		// Token: 0x04000A8D RID: 2701
		DatadiskUnlocksMerc,
		// Token: 0x04000A8E RID: 2702
		DatadiskUnlocksItem,
		// Token: 0x04000A8F RID: 2703
		ActionPerTurn,
		// Token: 0x04000A90 RID: 2704
		ActionCost,
		// Token: 0x04000A91 RID: 2705
		InventoryForbidden,
		// Token: 0x04000A92 RID: 2706
		InteractionsForbiden,
		// Token: 0x04000A93 RID: 2707
		InventoryUseCost,
		// Token: 0x04000A94 RID: 2708
		InteractionsUseCost,
		// Token: 0x04000A95 RID: 2709
		StarvationLimit,
		// Token: 0x04000A96 RID: 2710
		PainThresholdLimit,
		// Token: 0x04000A97 RID: 2711
		MissionsComplete,
		// Token: 0x04000A98 RID: 2712
		MissionObjective,
		// Token: 0x04000A99 RID: 2713
		TurretHealth,
		// Token: 0x04000A9A RID: 2714
		TurretDamage,
		// Token: 0x04000A9B RID: 2715
		GrenadeDamage,
		// Token: 0x04000A9C RID: 2716
		ThrowbackDistance,
		// Token: 0x04000A9D RID: 2717
		RegenerationPerTurn,
		// Token: 0x04000A9E RID: 2718
		NoEffect,
		// Token: 0x04000A9F RID: 2719
		AtrophyPerTurn,
		// Token: 0x04000AA0 RID: 2720
		StunPerTurn,
		// Token: 0x04000AA1 RID: 2721
		NoticeHiddenEnemies,
		// Token: 0x04000AA2 RID: 2722
		AllConsumablesStack,
		// Token: 0x04000AA3 RID: 2723
		WeightAffectDodge,
		// Token: 0x04000AA4 RID: 2724
		AllWeaponCondition,
		// Token: 0x04000AA5 RID: 2725
		FireDuration,
		// Token: 0x04000AA6 RID: 2726
		CorpseBonusItemsCount,
		// Token: 0x04000AA7 RID: 2727
		IgnoreInfection,
		// Token: 0x04000AA8 RID: 2728
		ShardDamage,
		// Token: 0x04000AA9 RID: 2729
		ShellAmmoDamage,
		// Token: 0x04000AAA RID: 2730
		AllDamage,
		// Token: 0x04000AAB RID: 2731
		DatadiskUnlocksMercClass,
		// Token: 0x04000AAC RID: 2732
		AlreadyUnlockedDatadisk,
		// Token: 0x04000AAD RID: 2733
		SkullBuffs,
		// Token: 0x04000AAE RID: 2734
		AlreadyUnlockedUltimate,
		// Token: 0x04000AAF RID: 2735
		SkullDebuffs,
		// Token: 0x04000AB0 RID: 2736
		RemovesUltimate,
		// Token: 0x04000AB1 RID: 2737
		HealWoundChanceBonus,
		// Token: 0x04000AB2 RID: 2738
		StationStatus,
		// Token: 0x04000AB3 RID: 2739
		StationOwner,
		// Token: 0x04000AB4 RID: 2740
		Technology,
		// Token: 0x04000AB5 RID: 2741
		Population,
		// Token: 0x04000AB6 RID: 2742
		Power,
		// Token: 0x04000AB7 RID: 2743
		ProduceItems,
		// Token: 0x04000AB8 RID: 2744
		RequiredItems,
		// Token: 0x04000AB9 RID: 2745
		TimeRemains,
		// Token: 0x04000ABA RID: 2746
		MissionRewardPoints,
		// Token: 0x04000ABB RID: 2747
		HumansKilled,
		// Token: 0x04000ABC RID: 2748
		QuasimorphKilled,
		// Token: 0x04000ABD RID: 2749
		StationsCount,
		// Token: 0x04000ABE RID: 2750
		Beneficiary,
		// Token: 0x04000ABF RID: 2751
		DamageTypeLacer,
		// Token: 0x04000AC0 RID: 2752
		DamageTypePoison,
		// Token: 0x04000AC1 RID: 2753
		ResistLacer,
		// Token: 0x04000AC2 RID: 2754
		ResistPoison,
		// Token: 0x04000AC3 RID: 2755
		WeaponPainDamageMult,
		// Token: 0x04000AC4 RID: 2756
		ExtraObstaclePierce,
		// Token: 0x04000AC5 RID: 2757
		Drunk,
		// Token: 0x04000AC6 RID: 2758
		Mission,
		// Token: 0x04000AC7 RID: 2759
		Container,
		// Token: 0x04000AC8 RID: 2760
		RemovesFire,
		// Token: 0x04000AC9 RID: 2761
		ToxicPuddleChance,
		// Token: 0x04000ACA RID: 2762
		CritDamage,
		// Token: 0x04000ACB RID: 2763
		QuasimorphBaronsKilled,
		// Token: 0x04000ACC RID: 2764
		ExpiresAfter,
		// Token: 0x04000ACD RID: 2765
		Reputation,
		// Token: 0x04000ACE RID: 2766
		TurnsToActivate,
		// Token: 0x04000ACF RID: 2767
		DamageBonus,
		// Token: 0x04000AD0 RID: 2768
		AddictionChance,
		// Token: 0x04000AD1 RID: 2769
		HealWoundChance,
		// Token: 0x04000AD2 RID: 2770
		CraftResource,
		// Token: 0x04000AD3 RID: 2771
		DamageTypeShock,
		// Token: 0x04000AD4 RID: 2772
		DamageTypeBeam,
		// Token: 0x04000AD5 RID: 2773
		HealAnyWounds,
		// Token: 0x04000AD6 RID: 2774
		ResistRadiation,
		// Token: 0x04000AD7 RID: 2775
		DamageTypePlasma,
		// Token: 0x04000AD8 RID: 2776
		DamageTypeExplosive,
		// Token: 0x04000AD9 RID: 2777
		MissionDifficulty,
		// Token: 0x04000ADA RID: 2778
		PlayerDeathStat,
		// Token: 0x04000ADB RID: 2779
		AllyKilledStat,
		// Token: 0x04000ADC RID: 2780
		ChipUnlockedStat,
		// Token: 0x04000ADD RID: 2781
		TotalIncomeStat,
		// Token: 0x04000ADE RID: 2782
		AmputationGetStat,
		// Token: 0x04000ADF RID: 2783
		CannibalismStat,
		// Token: 0x04000AE0 RID: 2784
		AmputationDoneStat,
		// Token: 0x04000AE1 RID: 2785
		MagnumPerkStatus,
		// Token: 0x04000AE2 RID: 2786
		SecondChance,
		// Token: 0x04000AE3 RID: 2787
		BatteryAmmoDamage,
		// Token: 0x04000AE4 RID: 2788
		HeavyAmmoBleedDamage,
		// Token: 0x04000AE5 RID: 2789
		ElementalResistPercent,
		// Token: 0x04000AE6 RID: 2790
		ArmorPenetration,
		// Token: 0x04000AE7 RID: 2791
		QmorphEffect,
		// Token: 0x04000AE8 RID: 2792
		Conversion,
		// Token: 0x04000AE9 RID: 2793
		PactCooldown,
		// Token: 0x04000AEA RID: 2794
		PactQmorphDebuff,
		// Token: 0x04000AEB RID: 2795
		ShockEffect,
		// Token: 0x04000AEC RID: 2796
		BeamEffect,
		// Token: 0x04000AED RID: 2797
		ColdEffect,
		// Token: 0x04000AEE RID: 2798
		EnemyCount,
		// Token: 0x04000AEF RID: 2799
		FoodRegeneration,
		// Token: 0x04000AF0 RID: 2800
		FovLookAngleMult,
		// Token: 0x04000AF1 RID: 2801
		WoundChanceOnPierce,
		// Token: 0x04000AF2 RID: 2802
		OffSlotCritChance,
		// Token: 0x04000AF3 RID: 2803
		RampUpShot,
		// Token: 0x04000AF4 RID: 2804
		CritPainDamageMult,
		// Token: 0x04000AF5 RID: 2805
		GainExpToPerks,
		// Token: 0x04000AF6 RID: 2806
		CreaturePierceBonus,
		// Token: 0x04000AF7 RID: 2807
		DestroyJammers,
		// Token: 0x04000AF8 RID: 2808
		SpotQuasimorphs,
		// Token: 0x04000AF9 RID: 2809
		ReviveHumans,
		// Token: 0x04000AFA RID: 2810
		DoAmputationChance,
		// Token: 0x04000AFB RID: 2811
		Disintegrate,
		// Token: 0x04000AFC RID: 2812
		PactBenefits,
		// Token: 0x04000AFD RID: 2813
		PactPenalties,
		// Token: 0x04000AFE RID: 2814
		StrategyTimeToChange,
		// Token: 0x04000AFF RID: 2815
		Victim,
		// Token: 0x04000B00 RID: 2816
		PowerContentration,
		// Token: 0x04000B01 RID: 2817
		ReviveCyborgs,
		// Token: 0x04000B02 RID: 2818
		FloorsCount,
		// Token: 0x04000B03 RID: 2819
		Usages,
		// Token: 0x04000B04 RID: 2820
		FactionType,
		// Token: 0x04000B05 RID: 2821
		FactionStatus,
		// Token: 0x04000B06 RID: 2822
		Headquarters,
		// Token: 0x04000B07 RID: 2823
		FactionAssets,
		// Token: 0x04000B08 RID: 2824
		AccessToTech,
		// Token: 0x04000B09 RID: 2825
		Missions,
		// Token: 0x04000B0A RID: 2826
		Barter,
		// Token: 0x04000B0B RID: 2827
		TradeVolume,
		// Token: 0x04000B0C RID: 2828
		Credit,
		// Token: 0x04000B0D RID: 2829
		TechLevel,
		// Token: 0x04000B0E RID: 2830
		TechLevelProgress,
		// Token: 0x04000B0F RID: 2831
		TechExpDelta,
		// Token: 0x04000B10 RID: 2832
		Augmentation,
		// Token: 0x04000B11 RID: 2833
		HealEfficiency,
		// Token: 0x04000B12 RID: 2834
		PowerDelta,
		// Token: 0x04000B13 RID: 2835
		DistancePenalty,
		// Token: 0x04000B14 RID: 2836
		ImplantSockets,
		// Token: 0x04000B15 RID: 2837
		ActiveImplant,
		// Token: 0x04000B16 RID: 2838
		WoundSlotType,
		// Token: 0x04000B17 RID: 2839
		Implant,
		// Token: 0x04000B18 RID: 2840
		DatadiskPlusRndItem,
		// Token: 0x04000B19 RID: 2841
		DatadiskPlusRndMerc,
		// Token: 0x04000B1A RID: 2842
		DatadiskPlusRndClass,
		// Token: 0x04000B1B RID: 2843
		Restoration,
		// Token: 0x04000B1C RID: 2844
		UnbreakablePact,
		// Token: 0x04000B1D RID: 2845
		PactPros,
		// Token: 0x04000B1E RID: 2846
		PactCons,
		// Token: 0x04000B1F RID: 2847
		Intoxication,
		// Token: 0x04000B20 RID: 2848
		Materials,
		// Token: 0x04000B21 RID: 2849
		StatusEffectInfection,
		// Token: 0x04000B22 RID: 2850
		StatusEffectPoison,
		// Token: 0x04000B23 RID: 2851
		StatusEffectMorphineAddiction,
		// Token: 0x04000B24 RID: 2852
		StatusEffectAlcoholAddiction,
		// Token: 0x04000B25 RID: 2853
		StatusEffectNicotineAddiction,
		// Token: 0x04000B26 RID: 2854
		StatusEffectGavaahAddiction,
		// Token: 0x04000B27 RID: 2855
		StatusEffectColdEffect,
		// Token: 0x04000B28 RID: 2856
		StatusEffectBeamEffect,
		// Token: 0x04000B29 RID: 2857
		StatusEffectShockEffect,
		// Token: 0x04000B2A RID: 2858
		StatusEffectInfectionChance,
		// Token: 0x04000B2B RID: 2859
		StatusEffectPoisonChance,
		// Token: 0x04000B2C RID: 2860
		StatusEffectMorphineAddictionChance,
		// Token: 0x04000B2D RID: 2861
		StatusEffectAlcoholAddictionChance,
		// Token: 0x04000B2E RID: 2862
		StatusEffectNicotineAddictionChance,
		// Token: 0x04000B2F RID: 2863
		StatusEffectGavaahAddictionChance,
		// Token: 0x04000B30 RID: 2864
		StatusEffectColdEffectChance,
		// Token: 0x04000B31 RID: 2865
		StatusEffectBeamEffectChance,
		// Token: 0x04000B32 RID: 2866
		StatusEffectShockEffectChance
	}
}
