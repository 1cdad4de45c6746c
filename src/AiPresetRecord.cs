/*
 * A config table row of AI tuning values: chances as floats, memory, pause, distance and sleep
 * values as ints, and feature toggles. Min and Max pairs give ranges. The record stores values as
 * they were set and does no range checks of its own.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class AiPresetRecord : ConfigTableRecord
    {
        public float GrenadeChance { get; set; }

        public float UltimateChance { get; set; }

        public int HuntMemory { get; set; }

        public SomniaBehave SomniaBehave { get; set; }

        public EndlessHuntBehave EndlessHuntBehave { get; set; }

        public bool IgnoreAllies { get; set; }

        public bool CanBeTraitor { get; set; }

        public bool CanOpenDoor { get; set; }

        public bool CanMeleeAttackDoor { get; set; }

        public float AvoidMineChance { get; set; }

        /// <summary>
        /// Chances are given per hazard type. The property has no initializer, so it stays null
        /// until something assigns it.
        /// </summary>
        public Dictionary<HazardType, float> AvoidDangerTerrainChances { get; set; }

        public int MinMigratePause { get; set; }

        public int MaxMigratePause { get; set; }

        public int MinMigrateDistance { get; set; }

        public int MaxMigrateDistance { get; set; }

        public int IdleFollowDistance { get; set; }

        public int MigrateFollowDistance { get; set; }

        public int FollowLatency { get; set; }

        public float BestFiremodeChance { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until something assigns it.
        /// </summary>
        public List<ItemClass> ItemsClassesAsGifts { get; set; }

        public bool PeriodicallySleeps { get; set; }

        public float MaxAttacksPercent { get; set; }

        public int InvestigateMemory { get; set; }

        public int MinStartSleepTime { get; set; }

        public int MaxStartSleepTime { get; set; }

        public bool CanUseItems { get; set; }

        public bool CanPanic { get; set; }

        public bool CanRage { get; set; }

        public float PanicChanceByTeammateDeath { get; set; }

        public float PanicChanceByLeaderDeath { get; set; }

        public float PanicChanceByDamage { get; set; }

        public float PanicChanceByEccolapse { get; set; }

        public float SurrenderChanceByDamage { get; set; }
    }
}
