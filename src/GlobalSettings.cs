/*
 * Holds game-wide tuning values as plain get/set properties with no logic, defaults or validation.
 * Value-typed members start at their language defaults (0, false, Sunday for DayOfWeek), and
 * strings, lists and arrays stay null until assigned, so every reader gets exactly what was set.
 * Related values come in groups the class does not check against each other: min/max pairs,
 * day-plus-hour schedules, and lists or arrays that read as parallel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MELLAFEN
{
	public class GlobalSettings
	{
		public string BuildVersion { get; set; }
		public int SaveVersion { get; set; }

		public bool Console { get; set; }
		public bool SkipIntro { get; set; }
		public bool SkipStartTutorialDialog { get; set; }
		public List<string> DateFormats { get; set; }

		public float LosLookAngle { get; set; }
		public int NotifyHiddenEnemiesRadius { get; set; }

		public int SummonedExpireTurns { get; set; }

		public string BrokenWeaponItemId { get; set; }
		public string StartSpaceObjectId { get; set; }
		public float SpawnItemOnDisassembleChance { get; set; }

		public string StartGameDate { get; set; }

		public List<string> StartMercenaries { get; set; }
		public List<string> StartClasses { get; set; }
		public List<string> StartReceipts { get; set; }
		public List<string> AllowEvacuationItems { get; set; }

		public string DefaultDifficulty { get; set; }
		public string DefaultDifficultyPage { get; set; }

		public string DeathGiftId { get; set; }


		public List<string> TutorialItemsInLocker { get; set; }
		public List<string> TutorialItemsOnCharacter { get; set; }
		public List<string> TutorialAncomRewardItems { get; set; }

		public int TutorialMachineBlockWait { get; set; }

		public string TutorialAncomQuestItemId { get; set; }
		public int AncomDataReputationReward { get; set; }

		/// <summary>
		/// Each schedule pairs a DayOfWeek with a separate hour count. Nothing here bounds the
		/// hours to 0–23, and an unassigned day reads as Sunday.
		/// </summary>
		public DayOfWeek ResetIncomeDeltaDay { get; set; }
		public int ResetIncomeDeltaHours { get; set; }

		public DayOfWeek GrabTechLevelDay { get; set; }
		public int GrabTechLevelHours { get; set; }

		/// <summary>
		/// Hour-based values here mix float and int, so a float one like this can hold fractions
		/// such as 0.5, while the int cooldowns and lifetimes below cannot.
		/// </summary>
		public float FactionTickIntervalHours { get; set; }
		public float MissionAddTimeHours { get; set; }
		public float StationVisitAddTimeHours { get; set; }
		/// <summary>
		/// The array's length is not tied to MaxTechLevel here, so a reader that indexes it by
		/// level must keep the two in step.
		/// </summary>
		public int[] TechLevelToPower { get; set; }
		public int StationChangeOwnerCooldownHours { get; set; }
		/// <summary>
		/// Min and max pairs such as these cooldowns, the mission lifetimes and the shipping hours
		/// are independent setters, and the class accepts a min above its max.
		/// </summary>
		public int StationAttackTargetCooldownMinHours { get; set; }
		public int StationAttackTargetCooldownMaxHours { get; set; }
		public int MissionMinLifeTimeHours { get; set; }
		public int MissionMaxLifeTimeHours { get; set; }
		public int StationProduceTimeInHours { get; set; }
		public float StationProducePopulationMult { get; set; }
		public int StationReplacingRandomItemIntervalHours { get; set; }
		public int StationShippingMinHours { get; set; }
		public int StationShippingMaxHours { get; set; }
		public int StationStorageLimit { get; set; }
		public float StationProductionTimeRatio { get; set; }

		public float PowerToRepMult { get; set; }
		/// <summary>
		/// Reputation bounds are float while the trade reputation thresholds below are int, so
		/// comparing them promotes the int to float.
		/// </summary>
		public float MinReputation { get; set; }
		public float MaxReputation { get; set; }
		public float ReputationRewardLimit { get; set; }

		/// <summary>
		/// Time-scale multipliers and DistanceToHours are double, unlike the float multipliers
		/// elsewhere, so storing a product with them back into a float needs an explicit cast.
		/// </summary>
		public double TimeScaleInBramfaturaMult { get; set; }
		public double TimeScaleX1Mult { get; set; }
		public double TimeScaleX4Mult { get; set; }
		public double TimeScaleX10Mult { get; set; }
		public double TimeScaleX100Mult { get; set; }

		public double DistanceToHours { get; set; }

		public int NewsLifetimeInHours { get; set; }

		/// <summary>
		/// Power news uses an int array and tech-level news a float array, and their lengths are
		/// not linked.
		/// </summary>
		public int[] FactionPowerGainNews { get; set; }
		public float[] FactionTechLevelGainNews { get; set; }


		public int MaxShippingCountForStation { get; set; }
		public int StationShippingMaxStack { get; set; }
		public int StationShippingMaxItemsCount { get; set; }
		public int StationShippingLeftNumber { get; set; }
		public float StationShippingMonthConsumeThreshold { get; set; }

		public int StationStartItemsCount { get; set; }
		public int MaxBarterPrice { get; set; }
		public float FlightTimeToPlanet { get; set; }
		public float FlightTimeToSatelite { get; set; }
		public int MaxTechLevel { get; set; }

		public float FactionAbsorbTechLevelMult { get; set; }

		public int MissionRewardMaxConsumables { get; set; }
		public int WipeRelationsReputationThreshold { get; set; }

		/// <summary>
		/// Each mission type (control, ritual, defense) has its own wave multiplier list, and the
		/// number of entries in one does not constrain the others.
		/// </summary>
		public List<float> ControlMissionWavePowerMults { get; set; }

		public int CounterattackMissionDurationTurns { get; set; }
		public int CounterattackMonsterGroupTechLevelBonus { get; set; }

		public int InfiltrationMonsterGroupTechLevelBonus { get; set; }

		public int RitualMonsterGroupTechLevelBonus { get; set; }
		public int RitualMissionDefenseDurationTurns { get; set; }
		public List<float> RitualMissionWavePowerMults { get; set; }

		public string DefenseMissionsBramfaturaId { get; set; }
		public int DefenseMissionDurationTurns { get; set; }
		public List<float> DefenseMissionWavePowerMults { get; set; }


		public int WorldPriceUpdateIntervalMonths { get; set; }

		public float WorldPriceOvergrowthPercent { get; set; }
		public int WorldPriceOvergrowthBonusItems { get; set; }

		public int StationAddFactionItemsTimerWeeks { get; set; }
		public float StationAddFactionItemsStationsPercent { get; set; }
		public int StationAddFactionItemsNumber { get; set; }

		// crazy prices rules begin
		public float PriceMultipliersNoStock { get; set; }
		/// <summary>
		/// Each of the five stock tiers has its own multiplier, and the stock amounts that separate
		/// the tiers are not defined in this class.
		/// </summary>
		public float PriceMultipliersLowStock { get; set; }
		public float PriceMultipliersMeidumStock { get; set; }
		public float PriceMultipliersHighStock { get; set; }	
		public float PriceMultipliersExcessStock { get; set; }
		// crazy prices rules end

		
		public int TradeMinReputationToExchange { get; set; }
		/// <summary>
		/// Exchange, sell and buy each have a separate minimum reputation, so any one can be
		/// tightened without affecting the other two.
		/// </summary>
		public int TradeMinReputationToSell { get; set; }
		public int TradeMinReputationToBuy { get; set; }

		public int TradeBuyItemRepThreshold { get; set; }
		public int TradeSellItemRepThreshold { get; set; }

		public float TradeSellItemMult1 { get; set; }
		public float TradeSellItemMult2 { get; set; }

		public List<string> ProxyCompanyStrategiesList { get; set; }
		

		// digitization
		public int TrainingPerkInHours { get; set; }
		

		/// <summary>
		/// Clone and restore durations are whole hours, so a half-hour value cannot be expressed.
		/// </summary>
		public int CloneMercDurationInHours { get; set; }
		public int RestoreMercHealthHours { get; set; }
		public int RestoreMercWoundInHours { get; set; }
		public int RestoreMercAmpInHours { get; set; }

		// items drop
		public float ItemDropWeightConst { get; set; }
		public int ItemDropIncrementCoef { get; set; }
		public float ItemDropScaleCoef { get; set; }
		public float ItemDropPriceLogCoef { get; set; }
		public int ItemDropContainersPercent { get; set; }
		public float CorridorWeightInDropMult { get; set; }
		public float ContainerManualDropPointsConversion { get; set; }

		// bramfatura
		public float BramfaturaMonsterPointsBase { get; set; }
		public float BramfaturaMonsterPointsPerFloor { get; set; }
		public float BramfaturaItemPoints { get; set; }
		/// <summary>
		/// Jump and invasion costs are ranges rather than single values, held in IntRange.
		/// </summary>
		public IntRange BramfaturaJumpCostRange { get; set; }
		public IntRange BramfaturaInvasionCostRange { get; set; }

		// ap
		public float SlowMoveStarvationMult { get; set; }
		public float NormalMoveStarvationMult { get; set; }
		public float RunMoveStarvationMult { get; set; }
		public float RunAccuracyDebuff { get; set; }

		/// <summary>
		/// Player and monster movement time scales are separate triples, so changing one side
		/// leaves the other unchanged.
		/// </summary>
		public float PlayerSlowMoveTimeScale { get; set; }
		public float PlayerNormalMoveTimeScale { get; set; }
		public float PlayerRunMoveTimeScale { get; set; }

		public float MonsterSlowMoveTimeScale { get; set; }
		public float MonsterNormalMoveTimeScale { get; set; }
		public float MonsterRunMoveTimeScale { get; set; }

		// mobs
		public int SomniaMoveTimerMin { get; set; }
		public int SomniaMoveTimerMax { get; set; }

		// aggro
		public float AggroExplosionChance { get; set; }
		public int AggroExplosionRadius { get; set; }
		public int AggroGunshotRadius { get; set; }

		// fear
		public float MoveChanceWhileDesperate { get; set; }

		// terminal states
		public int CantMoveAPTime { get; set; }
		public int EccolapseAPTime { get; set; }

		// graphic prefabs
		public float MapObstacleDamageWhitefadeDuration { get; set; }
		public int MaxCorpsesInTile { get; set; }

		public List<string> ValidRechargeBatteries { get; set; }

		// qmorphos
		public int QmorphosMaxLevel { get; set; }
		public int[] QmorphosPerTurnPoints { get; set; }
		/// <summary>
		/// Points and weights are separate arrays with no length relation kept by the class, so
		/// pairing entries by index depends on the assigned data.
		/// </summary>
		public int[] QmorphosPerTurnWeights { get; set; }
		public int Qmorphos2PhaseOstMinLevel { get; set; }
		public int Qmorphos3PhaseOstMinLevel { get; set; }
		public string MutateMobClassId { get; set; }


		// fire effect
		public int StrongFireDuration { get; set; }
		public int WeakFireDuration { get; set; }
		/// <summary>
		/// This is a float array whose length is not fixed here, unlike the fire durations above,
		/// which are int.
		/// </summary>
		public float[] SpawnWeakFireDuringLifetime { get; set; }
		public float BurningCreatureSpawnFireChance { get; set; }
		public int BurningDamagePerTurnMin { get; set; }
		public int BurningDamagePerTurnMax { get; set; }
		public float BurningEffectWoundChance { get; set; }
		public float OilSpawnFireChance { get; set; }
		public int FireDamageToItemPerTurn { get; set; }
		public List<string> FireItemConvertsFrom { get; set; }
		/// <summary>
		/// From and To are separate lists with no enforced equal count, so any pairing by position
		/// rests on the assigned data.
		/// </summary>
		public List<string> FireItemConvertsTo { get; set; }

		// toxic effect
		public int[] ToxicDamagePerPuddleSize { get; set; }
		/// <summary>
		/// Toxic damage to items per turn is an int while ToxicDamageMulti is a float, so applying
		/// the multiplier yields a float result.
		/// </summary>
		public int ToxicDamageToItemPerTurn { get; set; }
		public string ToxicDamageType { get; set; }
		public float ToxicDamageMulti { get; set; }
		public int ToxicPuddleLifeTime { get; set; }

		// dodge and throw model
		public float MinHitChance { get; set; }
		/// <summary>
		/// These hit and accuracy coefficients are plain floats with no range checks, and the class
		/// does not keep MinHitChance and CapAccuracy in order.
		/// </summary>
		public float CapAccuracy { get; set; }
		public float OvercapCritModifier { get; set; }
		public float CurveSmoothingCoef { get; set; }
		public float ExponentCoef { get; set; }

		// wounds
		public float WoundChanceModifier { get; set; }
		public float AmputationDmgThresholdMult { get; set; }
		public float AmputationWeaponTraitDmgThresholdMult { get; set; }
		public float MobAugSpawnMinHpPercent { get; set; }
		public float ImplantGainChanceOnAmputation { get; set; }

		// auto-implants
		public List<AugmentationClass> QuasiAugmentationClasses { get; set; }

		// rest
		public float[] StarvationRegenWeights { get; set; }
		/// <summary>
		/// Regen weights are float and regen values are int, held in separate arrays whose lengths
		/// are not checked.
		/// </summary>
		public int[] StarvationRegenValues { get; set; }

		// weight
		public float ItemsWeightModCap { get; set; }
		public float WeightSatietyDrainMod { get; set; }
		public float BaseWeightAffectDodgeMult { get; set; }
		public float BaseWeightAffectThrowbackMult { get; set; }

		// repair
		public List<ArmorSubClass> RepairAllArmorsSubclasses { get; set; }
		/// <summary>
		/// Repair lists are typed by ArmorSubClass or WeaponSubClass, so each can only name members
		/// of its enum.
		/// </summary>
		public List<WeaponSubClass> RepairAllMeleeWeaponsSubclasses { get; set; }
		public List<WeaponSubClass> RepairAllFirearmsWeaponsSubclasses { get; set; }
		public List<WeaponSubClass> RepairAllTechWeaponsSubclasses { get; set; }
		public List<WeaponSubClass> RepairAllToolsSubclasses { get; set; }

		public List<ArmorSubClass> RepairAllQuasiItemsArmorSubClasses { get; set; }
		public List<WeaponSubClass> RepairAllQuasiItemsWeaponSubClasses { get; set; }

		// pain threshold
		public int PainThresholdYellowPercent { get; set; }
		/// <summary>
		/// Pain thresholds are int percents, so a value like 33.5 cannot be stored.
		/// </summary>
		public int PainThresholdRedPercent { get; set; }
		public float PainThresholdGlobalDmgMult { get; set; }

		// fixed wound resolution
		public int WoundFixedResolutionPeriod { get; set; }
		public float WoundDefaultResolutionChance { get; set; }
		public float WoundResolutionBadLuckStep { get; set; }

		// stun progression gate
		public int FrozenStunAfterProgressionLevel { get; set; }
		public int ShockStunAfterProgressionLevel { get; set; }

		//  raw magic summon counts
		public int QmorphSummonCountMin { get; set; }
		/// <summary>
		/// Summon count bounds are ints with no enforced order.
		/// </summary>
		public int QmorphSummonCountMax { get; set; }
		
		//visit neurostation speed
		public float FastScrollMult { get; set; }
		/// <summary>
		/// Scroll settings are floats with no lower bound, so zero or negative values pass through
		/// unchanged.
		/// </summary>
		public float ScrollAbsSpeed { get; set; }
		
		//mouse wheel
		public float MouseScrollSensitivity { get; set; }

		//Controller
		public List<Guid> PlaystationGuids { get; set; }
		/// <summary>
		/// Both lists hold System.Guid values, which compare by value, and nothing prevents the
		/// same Guid from appearing in both.
		/// </summary>
		public List<Guid> NintendoGuids { get; set; }
	}
}
