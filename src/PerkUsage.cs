/*
 * Declares four enums, and only PerkLevelUpActionType sets any values by hand. The others number
 * their members from zero in declaration order, so None, Normal and Ignore are the defaults of
 * their types. Explicit values here pin numbers that later members count on.
 */
namespace MELLAFEN
{
	public enum PerkLevelUpActionType
	{
		None,
		ShotRangedWeapon,
		OnRangedBlindHit,
		ShotShellsAmmo,
		Shot9mm42Ammo,
		ShotHeavyAmmo,
		ShotSuperHeavyAmmo,
		ShotBatteryAmmo,
		ShotLastBullet,
		ShotFirstBullet,
		OnBarehandHit,
		HitWithStatusEffect,
		OnFireBeamAttack,
		OnStealthAttack,
		OnAttackWithBatteryAmmo,
		OnCrit,
		OnEnemyAlert,
		ThrowMeleeWeapon,
		ThrowGrenade,
		OnWeaponReload,
		/// <summary>
		/// The value 20 equals what counting from None = 0 already gives. A member inserted above
		/// would therefore also become 20 and share that value with MeleeKill, which C# allows
		/// without error.
		/// </summary>
		MeleeKill = 20,
		RipLimbInCombat,
		/// <summary>
		/// The value 22 likewise equals the implicit count and fixes the numbers after it, with
		/// WeightMove at 23.
		/// </summary>
		Run = 22,
		WeightMove,
		WeightStealth,
		SkipTurnStealth,
		UltimateActivation,
		ImplantActivation,
		OnPainLimitBreak,
		PlayerAttacked,
		PlayerHitted,
		MeleeHitOnEnemy,
		ExplosionHitOnEnemy,
		EnemyAttackMissed,
		ReceiveWound,
		ReceiveHumanWound,
		ReceiveCyborgWound,
		ReceiveBleedingWound,
		ReceiveDamagingWound,
		ReceiveInfection,
		ReceiveAddiction,
		ReceiveStarvationDamage,
		HealthBelow20Percent,
		HealthBelow30Percent,
		HealthBelow40Percent,
		HealthBelow50Percent,
		GetAmputationInCombat,
		OnWoundFixate,
		OnCyborgWoundFixate,
		OnHumanWoundFixate,
		OnWoundInflict,
		OnMeleeWoundInflict,
		OnPhysicalWoundInflict,
		OnElementalWoundInflict,
		EatRawHumanMeat,
		EatingMouthMeds,
		EatingAddictives,
		UseDrugs,
		EatingGavvakh,
		EatingFood,
		UsingSyringeMeds,
		UsingAnyMeds,
		AmmoBelow20Percent,
		AmmoBelow30Percent,
		AmmoBelow40Percent,
		AmmoBelow50Percent,
		DmgAbsorbedByResist,
		PhysicalDmgAbsorbedByResist,
		ElementalDmgAbsorbedByResist,
		PlaceTurret,
		OnAllyHeal,
		OnAllyDeath,
		ExplodeBarrel,
		PutFireOnEnemy,
		OnTakingBurn,
		BrokeObstacles,
		NoticeHiddenEnemy,
		OnEnemySpotted,
		LootUniqCorpse,
		RepairItem,
		DisassembleBatteryGuns,
		OnQmorphStageChanged,
		OnProductionCraft,
		OnMedicalCraft,
		AnyKill,
		AnyThrowKill,
		IdleKill,
		Combat
	}
	public enum PerkTooltipMode
	{
		Normal,
		NoProgressionInfo
	}
	public enum RepairSpecialRule
	{
		None,
		All,
		AllArmors,
		AllWeapons,
		AllMeleeWeapons,
		AllFirearmsWeapons,
		AllTechWeapons,
		AllTools,
		AllQuasiItems
	}
	public enum SomniaBehave
	{
		Ignore,
		Sleep,
		EccolapseBack
	}
}
