namespace MELLAFEN
{
	/// <summary>
	/// Because these are const fields, C# compiles each string into every assembly that reads it.
	/// Changing a value here has no effect in those assemblies until they are rebuilt.
	/// </summary>
	public static class ParameterNames
	{
		public const string PARAM_THROW_AUTO_HIT = "BThrowAutoHit";

		public const string PARAM_THROW_AUTO_CRIT = "BThrowAutoCrit";

		public const string PARAM_PIERCING_THROW = "BPiercingThrow";

		public const string PARAM_MUTILATE = "BMutilate";

		public const string PARAM_OFFHAND_CRIT_BONUS = "FOffHandCritBonus";

		public const string PARAM_SINGLE_LOAD = "BSingleLoad";

		public const string PARAM_EXTRA_KNOCKBACK = "BExtraKnockback";

		public const string PARAM_PAIN_CRIT_MULT = "FPainCritMult";

		public const string PARAM_SUPPRESSOR = "BSuppressor";

		public const string PARAM_PIERCING_TRAUMA = "FPiercingTrauma";

		public const string PARAM_INCENDIARY_CHANCE = "FIncendiaryChance";

		/// <summary>
		/// The text leaves out the "Chance" found in the constant name, so the key is
		/// "FFireSpread". The toxic and water keys below follow the same form.
		/// </summary>
		public const string PARAM_FIRE_SPREAD_CHANCE = "FFireSpread";

		public const string PARAM_TOXIC_SPREAD_CHANCE = "FToxicSpread";

		public const string PARAM_WATER_SPREAD_CHANCE = "FWaterSpread";

		public const string PARAM_START_SPREAD_DISTANCE = "IStartSpreadDistance";

		public const string PARAM_STUN_CHANCE = "FStunChance";

		/// <summary>
		/// The text shortens explosion to "Expl". The explosion stun duration key further down does
		/// the same, giving "IExplStunDuration".
		/// </summary>
		public const string PARAM_EXPLOSION_STUN_CHANCE = "FExplStunChance";

		public const string PARAM_PAIN_DAMAGE_MULT = "FPainDamageMult";

		public const string PARAM_RAMP_UP_PROJECTILES = "IRampUpProjectiles";

		public const string PARAM_MELEE_CLEAVE = "BMeleeCleave";

		public const string PARAM_UNTHROWABLE = "BUnthrowable";

		public const string PARAM_FRAGILE = "IFragile";

		public const string PARAM_UNWIELDY_MULT = "FUnwieldyMult";

		public const string PARAM_OVERCLOCK_DAMAGE = "IOverclockDamage";

		public const string PARAM_OVERHEAT_DURABILITY = "IOverheatDurability";

		public const string PARAM_HEAVY_WEAPON = "BHeavyWeapon";

		public const string PARAM_BIPOD_ACCURACY = "FBipodAccuracy";

		public const string PARAM_BIPOD_SCATTER = "FBipodScatter";

		public const string PARAM_SELFCHARGING = "BSelfcharging";

		/// <summary>
		/// The text drops "Ammo", so the key is just "SExplosive". It is separate from "BExplosion"
		/// and "SExplosionId" elsewhere in this class.
		/// </summary>
		public const string PARAM_EXPLOSIVE_AMMO = "SExplosive";

		public const string PARAM_RICOCHET = "IRicochet";

		public const string PARAM_MAX_DISTANCE = "IMaxDistance";

		/// <summary>
		/// The name says added falloff, but the text is "FFalloffBonus". Search by that string to
		/// find where this key is read.
		/// </summary>
		public const string PARAM_ADDED_FALLOFF = "FFalloffBonus";

		/// <summary>
		/// The effective range keys differ in form: this one is "IAddedEffectiveRange" and the
		/// later one is "IEffRangeStarts". They are two separate keys.
		/// </summary>
		public const string PARAM_ADDED_EFFECTIVE_RANGE = "IAddedEffectiveRange";

		public const string PARAM_LASER_SIGHT = "BLaserSight";

		public const string PARAM_CORROSIVE_EFFECT = "FCorrosiveEffect";

		public const string PARAM_BACKSTAB_CRIT_CHANCE = "FBackstabCritChance";

		/// <summary>
		/// The text shortens damage to "Dmg", so it reads "FBackstabCritDmg", while the chance key
		/// above spells out "Chance".
		/// </summary>
		public const string PARAM_BACKSTAB_CRIT_DMG = "FBackstabCritDmg";

		public const string PARAM_SUPPRESSED_ACCURACY = "FSuppressedAccuracy";

		public const string PARAM_EXPLOSION_ID = "SExplosionId";

		public const string PARAM_PROJECTILE_ID = "SProjectileId";

		public const string PARAM_HEALTH_RECOVERY = "FHealthRecovery";

		public const string PARAM_POISON_CHANCE = "FPoisonChance";

		public const string PARAM_CYBER_SHOCK_WOUND_CHANCE = "FCyberShockWoundChance";

		public const string PARAM_MIN_COUNT = "IMinCount";

		public const string PARAM_MAX_COUNT = "IMaxCount";

		public const string PARAM_SHIELD_CAPACITY = "IShieldCapacity";

		public const string PARAM_ROOT_CHANCE = "FRootChance";

		public const string PARAM_SALVO_INTERVAL = "FSalvoInterval";

		public const string PARAM_DURATION = "IDuration";

		public const string PARAM_COOLDOWN = "ICooldown";

		public const string PARAM_ACTIVATION = "IActivation";

		/// <summary>
		/// The text starts with "B" even though the name ends in DURATION. PARAM_DURATION, by
		/// contrast, starts with "I".
		/// </summary>
		public const string PARAM_ACTION_POINT_DURATION = "BActionPointDuration";

		public const string PARAM_MIN_DAMAGE = "IMinDamage";

		public const string PARAM_MAX_DAMAGE = "IMaxDamage";

		/// <summary>
		/// The text is the bare "FDamage". A prefix test on it would also match "FDamageStatusMult"
		/// further down, so only exact comparison keeps the two apart.
		/// </summary>
		public const string PARAM_ALL_DAMAGE = "FDamage";

		public const string PARAM_RANGE_DAMAGE = "FRangeDamage";

		public const string PARAM_MELEE_DAMAGE = "FMeleeDamage";

		public const string PARAM_TURRET_DAMAGE = "FTurretDamage";

		public const string PARAM_GRENADE_DAMAGE = "FGrenadeDamage";

		public const string PARAM_MACHINE_GUN_DAMAGE = "FMachineGunDamage";

		public const string PARAM_SHARD_DAMAGE = "FShardDamage";

		public const string PARAM_SHELL_AMMO_DAMAGE = "FShellAmmoDamage";

		public const string PARAM_9_MM_42_AMMO_DAMAGE = "F9mm42AmmoDamage";

		public const string PARAM_BATTERY_AMMO_DAMAGE = "FBatteryAmmoDamage";

		public const string PARAM_HEAVY_AMMO_BLEED_DAMAGE = "IHeavyAmmoBleedDamage";

		public const string PARAM_LOS_BONUS = "ILosBonus";

		/// <summary>
		/// This key and the next differ only in their first letter, "IResists" against "FResists".
		/// A comparison that ignores case or strips the leading letter would merge them.
		/// </summary>
		public const string PARAM_ALL_RESISTS = "IResists";

		public const string PARAM_ALL_RESISTS_PERCENT = "FResists";

		public const string PARAM_ALL_ELEM_RESISTS_PERCENT = "FElementalResists";

		public const string PARAM_ALL_PHYS_RESISTS_PERCENT = "FPhysicalResists";

		public const string PARAM_INCOME_DAMAGE = "FIncomeDamage";

		public const string PARAM_PISTOL_ACCURACY = "FPistolAccuracy";

		public const string PARAM_RANGE_ACCURACY = "FRangeAccuracy";

		public const string PARAM_MELEE_ACCURACY = "FMeleeAccuracy";

		/// <summary>
		/// The words are in a different order from the name: the text is "FAccuracyCoverBonus".
		/// </summary>
		public const string PARAM_COVER_ACCURACY = "FAccuracyCoverBonus";

		public const string PARAM_ACCURACY_BONUS = "FAccuracyBonus";

		public const string PARAM_CRIT_CHANCE = "FCritChance";

		public const string PARAM_CRIT_DAMAGE = "FCritDamage";

		public const string PARAM_RANGE_CRIT_CHANCE = "FRangeCritChance";

		/// <summary>
		/// The text is "FScatter", without the "Bonus" in the constant name.
		/// </summary>
		public const string PARAM_SCATTER_BONUS = "FScatter";

		public const string PARAM_DODGE = "FDodge";

		public const string PARAM_WOUND_CHANCE = "FWoundChance";

		/// <summary>
		/// This differs from the key above only by a leading "Do": "FDoWoundChance" against
		/// "FWoundChance".
		/// </summary>
		public const string PARAM_DO_WOUND_CHANCE = "FDoWoundChance";

		public const string PARAM_DO_AMP_CHANCE = "FDoAmpChance";

		public const string PARAM_PAIN_MULT = "FPainMult";

		/// <summary>
		/// The name ends in MULT, but the text is "FMaxPainThreshold". Matching must use the
		/// threshold wording.
		/// </summary>
		public const string PARAM_MAX_PAIN_MULT = "FMaxPainThreshold";

		public const string PARAM_PAIN_REGEN = "IPainRegen";

		public const string PARAM_ARMOR_PENETRATION = "FArmorPenetration";

		public const string PARAM_MAX_PAIN = "IMaxPain";

		public const string PARAM_MAX_HEALTH = "IMaxHealth";

		public const string PARAM_TURRET_HEALTH = "ITurretHealth";

		public const string PARAM_HEALTH_REGEN = "IHealthRegen";

		public const string PARAM_PLACEMENT_RANGE = "IPlacementRange";

		public const string PARAM_HEALTH_PERCENT_REGEN = "FHealthPercentRegen";

		/// <summary>
		/// The name and the text spell the last word differently, "QUASIMORH" against "Quasimorph".
		/// Only the text counts when keys are compared.
		/// </summary>
		public const string PARAM_AFFECTED_QUASIMORH = "FAffectedQuasimorph";

		public const string PARAM_CONVERSION_CHANCE = "FConversionChance";

		public const string PARAM_PACT_COOLDOWN = "FPactCooldown";

		public const string PARAM_PACT_DEBUFF = "FPactDebuff";

		public const string PARAM_PIERCE = "FPierce";

		public const string PARAM_FIXATE_ADDED_CHANCE = "FFixateAddedChance";

		public const string PARAM_FIXATE_HUMAN_ADDED_CHANCE = "FFixateHumanAddedChance";

		public const string PARAM_FIXATE_CYBORG_ADDED_CHANCE = "FFixateCyborgAddedChance";

		public const string PARAM_SHOCK_MULT = "FShockMult";

		public const string PARAM_BEAM_MULT = "FBeamMult";

		public const string PARAM_COLD_MULT = "FColdMult";

		public const string PARAM_POISON_MULT = "FPoisonMult";

		public const string PARAM_DAMAGE_STATUS_MULT = "FDamageStatusMult";

		public const string PARAM_STARV_DELTA = "FStarvDelta";

		public const string PARAM_STARV_STANCE_BONUS = "IStarvStanceBonus";

		public const string PARAM_MAX_STARVATION = "IMaxStarvation";

		public const string PARAM_FOOD_REGEN = "IFoodRegen";

		public const string PARAM_ENEMY_COUNT = "IEnemyCount";

		public const string PARAM_ENEMY_STUN_DURATION = "IEnemyStunDuration";

		public const string PARAM_EXPLOSION_STUN_DURATION = "IExplStunDuration";

		/// <summary>
		/// This key and the next shorten action points to "AP": "IAddedAP" and "FRestoreAP".
		/// </summary>
		public const string PARAM_ADDED_ACTION_POINT = "IAddedAP";

		public const string PARAM_RESTORE_AP_CHANCE = "FRestoreAP";

		/// <summary>
		/// The text "BThirdWeaponSlot" contains the word "Weapon", which the constant name lacks.
		/// </summary>
		public const string PARAM_THIRDSLOT = "BThirdWeaponSlot";

		public const string PARAM_VEST_SLOTS = "IVestSlots";

		public const string PARAM_RELOAD_TIME = "IReloadTime";

		public const string PARAM_WEAPON_DISTANCE = "IWeaponDistance";

		public const string PARAM_SPRINT_ACC_DEBUFF = "FSprintAccDebuff";

		/// <summary>
		/// The text is "IMeleeThrowBack", with no "Distance".
		/// </summary>
		public const string PARAM_MELEE_THROWBACK_DISTANCE = "IMeleeThrowBack";

		public const string PARAM_ALL_CONSUMABLES_STACK = "IAllConsumablesStack";

		public const string PARAM_WEIGHT_AFFECT_DODGE = "FWeightAffectDodge";

		public const string PARAM_WEAPON_DURABILITY = "FWeaponDurability";

		public const string PARAM_ARMOR_DURABILITY = "FArmorDurability";

		public const string PARAM_FIRE_DURATION = "IFireDuration";

		/// <summary>
		/// The text adds "Bonus" to the name's wording: "FBurnChanceBonus".
		/// </summary>
		public const string PARAM_BURN_CHANCE = "FBurnChanceBonus";

		/// <summary>
		/// The texts of this key and the next differ only in the first letter, "ILootCorpseItem"
		/// against "FLootCorpseItem", even though the names differ by the word CORPSE. The storage
		/// key that follows is "FLootStorageItem".
		/// </summary>
		public const string PARAM_LOOT_BONUS = "ILootCorpseItem";

		public const string PARAM_LOOT_CORPSE_BONUS = "FLootCorpseItem";

		public const string PARAM_LOOT_STORAGE_BONUS = "FLootStorageItem";

		public const string PARAM_IGNORE_INFECTION = "BIgnoreInfection";

		public const string PARAM_FIX_ALL_WOUNDS = "BFixAllWounds";

		public const string PARAM_FIX_ALL_HUMAN_WOUNDS = "BFixAllHumanWounds";

		public const string PARAM_FIX_ALL_CYBORG_WOUNDS = "BFixAllCyborgWounds";

		public const string PARAM_THROWBACK_CHANCE = "FThrowbackChance";

		public const string PARAM_EQUIPMENT_WEIGHT = "FEquipmentWeight";

		public const string PARAM_NOISE_SUPPRESSION = "FNoiseSuppression";

		/// <summary>
		/// The word order is "IAddedPistolRange", the reverse of the name's PISTOL_ADDED.
		/// </summary>
		public const string PARAM_PISTOL_ADDED_RANGE = "IAddedPistolRange";

		public const string PARAM_ENERGY_SAVING = "FEnergySaving";

		public const string PARAM_BURN_IMMUNE = "BBurnImmune";

		public const string PARAM_SCHOLAR_CRAFT = "IScholarCraft";

		public const string PARAM_MEDICAL_CRAFT = "IMedicalCraft";

		public const string PARAM_REVEALING_SIGNAL = "BRevealingSignal";

		public const string PARAM_REVEAL_RANGE = "IRevealRange";

		public const string PARAM_HEAVY_AMMO_DAMAGE = "FHeavyAmmoDamage";

		public const string PARAM_MARKSMAN_ACCURACY = "FMarksmanAccuracy";

		public const string PARAM_OPTICAL_RANGE = "IOpticalRange";

		public const string PARAM_PHYSICAL_WOUND_ADDED_DAMAGE = "IPhysicalWoundAddedDamage";

		/// <summary>
		/// The text shortens cooldown to "CD", giving "ICDRecovery".
		/// </summary>
		public const string PARAM_COOLDOWN_RECOVERY = "ICDRecovery";

		/// <summary>
		/// The text is "IGGKRadius", which does not appear in the constant name, so search by this
		/// string.
		/// </summary>
		public const string PARAM_GHOST_KILLER_RADIUS = "IGGKRadius";

		public const string PARAM_PAIN_EXTRA_AP_SKIP = "IPainExtraAPSkip";

		public const string PARAM_PROJ_EXPLOSION_CHANCE = "FProjectileExplosionChance";

		public const string PARAM_PROJ_EXPLOSION_ID = "SProjectileExplosionId";

		public const string PARAM_IMPLANT_RECOVERY = "IImplantRecovery";

		public const string PARAM_AUG_RESIST_BONUS_MULT = "FAugResistBonusMult";

		public const string PARAM_AUG_RESIST_DEBUFF_MULT = "FAugResistDebuffMult";

		public const string PARAM_THROW_RANGE_BONUS = "IThrowRangeBonus";

		public const string PARAM_THROW_CRIT_CHANCE = "FThrowCritChance";

		public const string PARAM_MULTI_HIT = "IMultiHit";

		public const string PARAM_HUNGER_DAMAGE_MULT = "FHungerDamageMult";

		public const string PARAM_9_MM_42_WOUND_CHANCE = "F9mm42WoundChance";

		public const string PARAM_SANDMAN_FALLOFF = "FSandmanFalloff";

		public const string PARAM_SANDMAN_SCATTER = "FSandmanScatter";

		/// <summary>
		/// The text is the shortened "FCyberCompDodge".
		/// </summary>
		public const string PARAM_CYBER_COMPATIBILITY_DODGE = "FCyberCompDodge";

		public const string PARAM_ALLY_REGEN = "IAllyRegen";

		public const string PARAM_ALLY_REGEN_DURATION = "IAllyRegenDuration";

		public const string PARAM_BAREHAND_CRIT_CHANCE = "FBarehandCritChance";

		public const string PARAM_BAREHAND_CRIT_DAMAGE = "FBarehandCritDmg";

		public const string PARAM_ALLY_ADDED_ACTION_POINTS = "IAllyAddedAP";

		public const string PARAM_DIRECT_CHANNEL = "BDirectChannel";

		public const string PARAM_SYMBIOSIS_DAMAGE = "FSymbiosisDamage";

		public const string PARAM_SYMBIOSIS_RESISTS = "FSymbiosisResists";

		public const string PARAM_COVER_BLOCK_BONUS = "ICoverBlockBonus";

		public const string PARAM_COVER_HIT_BONUS = "ICoverHitBonus";

		public const string PARAM_SELECT_TARGET = "BSelectTarget";

		public const string PARAM_QUASI_LEVEL = "IQuasiLevel";

		public const string PARAM_EXPLOSION = "BExplosion";

		public const string PARAM_EXPLOSION_MIN_DAMAGE = "IExplosionMinDamage";

		public const string PARAM_EXPLOSION_MAX_DAMAGE = "IExplosionMaxDamage";

		public const string PARAM_EXPLOSION_RADIUS = "IExplosionRadius";

		public const string PARAM_RAY = "BRay";

		public const string PARAM_RAY_MIN_DAMAGE = "IRayMinDamage";

		public const string PARAM_RAY_MAX_DAMAGE = "IRayMaxDamage";

		public const string PARAM_ITEM_EXPLODE = "BItemExplode";

		public const string PARAM_ITEM_EXPLODE_RADIUS = "IItemExplodeRadius";

		public const string PARAM_ITEM_EXPLODE_DAMAGE = "IItemExplodeDamage";

		public const string PARAM_RADIUS = "IRadius";

		public const string PARAM_INNER_RADIUS = "IInnerRadius";

		public const string PARAM_DEBUFF_DURATION = "IDebuffDuration";

		public const string PARAM_DEBUFF_DELAY = "IDebuffDelay";

		public const string PARAM_COUNTER = "ICounter";

		public const string PARAM_FIRE_WALL = "BFireWall";

		public const string PARAM_FIRE_BREATH = "BFireBreath";

		public const string PARAM_STONE_SKIN = "BStoneSkin";

		public const string PARAM_SS_RESISTS = "ISSResists";

		public const string PARAM_MASSACRE_DANCE = "BMassacreDance";

		/// <summary>
		/// The text is "FMDMeleeDmgMult", with "Dmg" in place of the name's DAMAGE.
		/// </summary>
		public const string PARAM_MD_MELEE_DAMAGE_MULT = "FMDMeleeDmgMult";

		public const string PARAM_MD_DOT = "IMDDot";

		public const string PARAM_BLOOD_REVIVAL = "BBloodRevival";

		public const string PARAM_BR_HEAL = "FBRHeal";

		public const string PARAM_ILLUSION = "BIllusion";

		public const string PARAM_BLOOD_STRIKE = "BBloodStrike";

		public const string PARAM_BLOOD_LUST = "BBloodLust";

		public const string PARAM_BLOOD_RESSURECT = "BBloodRessurect";

		public const string PARAM_BLOOD_RESSURECT_MONSTER = "SBloodRessurectMonster";

		public const string PARAM_BLOOD_RADIUS = "IBloodRadius";

		public const string PARAM_BLOOD_DAMAGE = "IBloodDamage";

		public const string PARAM_DAMAGE_TYPE = "SDamageType";

		public const string PARAM_BLOOD_TO_HEALTH = "IBloodToHealth";

		public const string PARAM_MUTATE = "BMutate";

		/// <summary>
		/// This has the same spelling split as PARAM_AFFECTED_QUASIMORH; here the text is only
		/// "SQuasimorph".
		/// </summary>
		public const string PARAM_MUTATED_QUASIMORH = "SQuasimorph";

		public const string PARAM_MUTATE_DURATION = "IMutateDuration";

		public const string PARAM_RESSURECT = "BRessurect";

		public const string PARAM_RESSURECT_MONSTER = "SRessurectMonster";

		public const string PARAM_RESSURECT_RADIUS = "IRessurectRadius";

		public const string PARAM_MAKE_ALLY = "BMakeAlly";

		/// <summary>
		/// The text drops "Make", so the key is "IAllyLifetime".
		/// </summary>
		public const string PARAM_MAKE_ALLY_LIFETIME = "IAllyLifetime";

		public const string PARAM_SECOND_CHANCE = "BSecondChance";

		public const string PARAM_EFF_RANGE_STARTS = "IEffRangeStarts";

		/// <summary>
		/// The quest keys from here on leave QUEST out of their text, so "SFaction" and
		/// "IReputation" are the whole keys. "FGainReputation" further down is a separate key.
		/// </summary>
		public const string PARAM_QUEST_FACTION = "SFaction";

		public const string PARAM_QUEST_REPUTATION = "IReputation";

		public const string PARAM_QUEST_FINISH_MISSION = "SFinishMission";

		public const string PARAM_QUEST_PROXY_FACTION = "SProxyFaction";

		public const string PARAM_QUEST_ALIVE_FACTION = "SAliveFaction";

		/// <summary>
		/// "SDestroyedFaction" here and "SFactionDestroyed" in PARAM_QUEST_FACTION_DESTROYED are
		/// separate keys made from the same two words in opposite order.
		/// </summary>
		public const string PARAM_QUEST_DESTROYED_FACTION = "SDestroyedFaction";

		/// <summary>
		/// A prefix test on "SStoryTrigger" would also match "SStoryTriggerContains" two entries
		/// down, so only exact comparison tells them apart.
		/// </summary>
		public const string PARAM_QUEST_STORY_TRIGGER = "SStoryTrigger";

		public const string PARAM_QUEST_NO_STORY_TRIGGER = "SNoStoryTrigger";

		public const string PARAM_QUEST_STORY_TRIGGER_CONTAINS = "SStoryTriggerContains";

		public const string PARAM_QUEST_RECEIVE_ITEM = "SReceiveItem";

		public const string PARAM_QUEST_RECEIVE_ITEM_COUNT = "IReceiveItemCount";

		public const string PARAM_QUEST_GAIN_POWER = "IGainPower";

		public const string PARAM_QUEST_GAIN_TECH_LEVELS = "IGainTechLevels";

		public const string PARAM_QUEST_GAIN_REPUTATION = "FGainReputation";

		public const string PARAM_QUEST_CAPTURE_STATIONS = "ICaptureStations";

		public const string PARAM_QUEST_STATION_DESTROYED = "SStationDestroyed";

		public const string PARAM_QUEST_MISSIONS_COMPLETED = "SMissionsCompleted";

		public const string PARAM_QUEST_MISSIONS_COMPLETED_COUNT = "IMissionsCompletedCount";

		public const string PARAM_QUEST_FACTION_WAR_VICTIM = "SFactionWarVictim";

		/// <summary>
		/// The count partner of the war victim key has the text "IFactionWarMissionsCount", not a
		/// form ending in VictimCount.
		/// </summary>
		public const string PARAM_QUEST_FACTION_WAR_VICTIM_COUNT = "IFactionWarMissionsCount";

		public const string PARAM_QUEST_LOCATION_CAPTURE = "SLocationCapture";

		public const string PARAM_QUEST_LOCATION_CAPTURE_COUNT = "ILocationCaptureCount";

		public const string PARAM_QUEST_LOCATION_CAPTURE_TOTAL = "ILocationCaptureTotal";

		public const string PARAM_QUEST_FACTION_DESTROYED = "SFactionDestroyed";

		public const string PARAM_QUEST_STRATEGY_DURATION_MIN = "IStrategyDurationMin";

		public const string PARAM_QUEST_STRATEGY_DURATION_MAX = "IStrategyDurationMax";

		public const string PARAM_QUEST_AWAITING_DAYS = "IAwaitingDays";

		public const string PARAM_QUEST_CORP_BAD_REPUTATION_COUNT = "ICorpBadReputationCount";

		/// <summary>
		/// The text is "FPowerThreshold", without the "Change" in the name.
		/// </summary>
		public const string PARAM_QUEST_POWER_CHANGE_THRESHOLD = "FPowerThreshold";

		public const string PARAM_QUEST_POWER_INITIAL_MIN = "FPowerInitialMin";

		public const string PARAM_QUEST_PLAYER_HAS_ITEM = "SPlayerHasItem";
	}
}
