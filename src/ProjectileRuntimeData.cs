/*
 * Declares plain data carriers with no methods: a large projectile struct, noise, root and sound
 * structs, several enums and a callback delegate. Other code fills and reads them. Being structs,
 * they are copied on assignment and when passed by value.
 */
using System;

namespace MELLAFEN
{
	/// <summary>
	/// A default instance has every number at zero and every bool false, so OverallDmgMult is 0,
	/// not 1, unless code sets it. Changes made to a copy never reach the original.
	/// </summary>
	public struct ProjectileRuntimeData
	{
		public float Speed;

		public float Accuracy;

		public float PierceChance;

		public float OverallDmgMult;

		public int Range;

		public float CritChanceBonus;

		public float CritDamageBonus;

		public int EffectiveRangeStarts;

		public float Falloff;

		public DmgInfoRuntime WeaponDamage;

		public float WoundChanceBonus;

		public float WoundChanceMult;

		public float ArmorPen;

		public bool DoAmpOnWound;

		public bool DoSilentDmg;

		public int StatusEffectId;

		public float StatusEffectDmgMult;

		public float StatusEffectChanceToApplyBonus;

		public float StatusEffectDamageModBonus;

		public float StatusEffectResistModBonus;

		public int WeaponId;

		public int OwnerNameTagId;

		public CreatureAlliance CreatureOwnerAlliance;

		public bool ShotFromCover;

		public float IncendiaryChance;

		public float AmmoStunChance;

		public int AmmoStunDuration;

		public float AmmoKnockBackChance;

		public WoundBonus WoundBonus;

		public bool HasExtraKnockback;

		public bool IsMaxHitChance;

		public bool NoCrit;

		public float CorrosiveModifier;

		public float BackstabCritChance;

		public float BackstabCritDamage;

		public float SuppressedAccuracy;

		public float PainMult;

		public int ExtraSkipAP;

		public float RootChance;

		public int RootDuration;

		public float ProjectileExplosionChance;

		public int ProjectileExplosionId;

		public bool MakeBloodDecals;

		public float ExplosionDamageMult;
	}
	public struct PropagatesNoise
	{
		public NoiseType NoiseType;

		public CellPosition Position;
	}
	public enum RaidType
	{
		Station,
		ProcMission,
		StoryMission,
		EditorTestGeneration
	}
	/// <summary>
	/// The ref parameter gives the callback the caller's component itself, so writes inside the
	/// callback change it. The unmanaged constraint limits T to types with no reference fields.
	/// </summary>
	public delegate void RefEntityAction<T>(int entity, ref T comp) where T : unmanaged;
	public enum RevivePenalty
	{
		NoPenalty,
		TimePenalty,
		PermanentDeath
	}
	public struct RootTarget
	{
		public int TargetUid;

		public float RootChance;

		public int RootDuration;
	}
	public struct SoundContext
	{
		public UnityEngine.Vector3 WorldPos;

		public bool ForceMono;
	}
	public enum SpaceObjectType
	{
		None,
		Planet,
		Satelite
	}
}
