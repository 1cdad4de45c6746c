/*
 * Saved bundle of difficulty settings. It holds on/off flags, enum choices for evacuation, revive,
 * drop, starting-equipment, backpack and stack rules, and numeric tuning values. Every member
 * except ContentDescriptor is marked [Save].
 */
using UnityEngine;

namespace MELLAFEN
{
    public class DifficultyPreset
    {
        [Save]
        public string Id { get; set; }

        /// <summary>
        /// SmoothProgression and Tutorial default to true when not assigned. The other bool
        /// members, which have no initializer, default to false.
        /// </summary>
        [Save]
        public bool SmoothProgression { get; set; } = true;

        [Save]
        public bool Tutorial { get; set; } = true;

        [Save]
        public float EnemyHealth { get; set; }

        /// <summary>
        /// This member, ExpMult and EnemyDodgeMult start at 1 when not assigned. The other float
        /// members start at 0.
        /// </summary>
        [Save]
        public float KilledMobsItemsCondition { get; set; } = 1f;

        [Save]
        public bool DeathGift { get; set; }

        [Save]
        public EvacRules EvacRules { get; set; }

        [Save]
        public bool Autosave { get; set; }

        [Save]
        public RevivePenalty RevivePenalty { get; set; }

        [Save]
        public DropPenalty DropPenalty { get; set; }

        [Save]
        public bool LosePerks { get; set; }

        [Save]
        public bool LoseRank { get; set; }

        [Save]
        public StartingEquip StartingEquip { get; set; }

        [Save]
        public float FactionGrowthSpeed { get; set; }

        [Save]
        public float FactionReputation { get; set; }

        [Save]
        public float MissionRewardPoints { get; set; }

        [Save]
        public float BarterValue { get; set; }

        [Save]
        public float MonsterPoints { get; set; }

        [Save]
        public float ItemPoints { get; set; }

        [Save]
        public float EnemyLos { get; set; }

        [Save]
        public float EnemyDamageMult { get; set; }

        [Save]
        public float EnemyResistance { get; set; }

        [Save]
        public float QmorphLevelGrowth { get; set; }

        [Save]
        public float QmorphStatsAffect { get; set; }

        [Save]
        public float EnemyActionPoint { get; set; }

        [Save]
        public float MagnumCraftingTime { get; set; }

        [Save]
        public bool LoseMissionOnDeath { get; set; }

        [Save]
        public bool LoseMissionOnEvacuation { get; set; }

        [Save]
        public float StartingMercCount { get; set; }

        [Save]
        public float StartingClassesCount { get; set; }

        [Save]
        public bool RndMercsAtStart { get; set; }

        [Save]
        public bool RndClassesAtStart { get; set; }

        [Save]
        public bool RndStartingEquip { get; set; }

        [Save]
        public bool EquipRepairAfterMission { get; set; }

        [Save]
        public bool RndStartLocation { get; set; }

        [Save]
        public BackpackSize BackpacksSize { get; set; }

        [Save]
        public ItemStacksSize ItemsStackSize { get; set; }

        [Save]
        public float MissionStageCountMod { get; set; }

        [Save]
        public bool ForbidKillFaction { get; set; }

        [Save]
        public float ExpMult { get; set; } = 1f;

        [Save]
        public float EnemyDodgeMult { get; set; } = 1f;

        /// <summary>
        /// Holds a UnityEngine.Object reference rather than a value, and it is the only member
        /// without the [Save] attribute.
        /// </summary>
        public Object ContentDescriptor { get; set; }
    }
}
