/*
 * Gathers the shared vocabulary of the game in one place: enums for AI events, commands, camera,
 * armor, augmentations and creature state, ability id strings, a pathfinding heuristic delegate,
 * and small serializable structs that Unity stores in inspector data. Most enums take implicit
 * values that count up from 0 in declaration order. Inserting or reordering a member therefore
 * shifts the integer of every member after it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace MELLAFEN
{
    public enum AIEventType
    {
        Noise,
        Damage,
        DamageDodge,
        TeammateDeath,
        PlayerDropItem,
        CallToDefense,
        FightCall,
        InvestigationCall,
        QmorphosChanged,
    }

    public enum AITimerType
    {
        Migration,
        StartSleep,
        Investigation,
        Hunt,
        CantMove,
        Eccolapse
    }

    /// <summary>
    /// Returns an estimated cost from a node to the goal for A* search. TNode must implement
    /// IPathNode. A* only guarantees shortest paths if the estimate never exceeds the true cost.
    /// </summary>
    public delegate float AStarHeuristic<TNode>(TNode node, TNode goal) where TNode : IPathNode;

    /// <summary>
    /// These are const strings, so their values are compiled into each caller. Changing one
    /// requires the code that uses it to be rebuilt.
    /// </summary>
    public static class AbilityIds
    {
        public const string ULTRAVOICE = "ultravoice";

        public const string NEURAL_SONAR = "neural_sonar";

        public const string BLOOD_FILTRATION = "blood_filtration";

        public const string DISCHARGE_CHAMBER = "discharge_chamber";

        public const string CORTEX_BOMB = "cortex_bomb";

        public const string QUASI_GENERATOR = "quasi_generator";

        public const string GAVAAH_INJECTOR = "gavaah_injector";

        public const string ADRENALINE_INJECTOR = "adrenaline_injector";

        public const string SEISMIC_GENERATOR = "seismic_generator";

        public const string FIELD_EMITTER = "field_emitter";

        public const string ETHEREAL_BARRIER = "ethereal_barrier";

        public const string ENERGY_SHIELD = "energy_shield";

        public const string BLOOD_PUMP = "blood_pump";

        public const string MED_AUTO_INJECTOR = "med_auto_injector";

        public const string HOLOGRAPHIC_PROJECTOR = "holographic_projector";

        public const string CYBER_TROJAN = "cyber_trojan";

        public const string RADIO_JACK = "radio_jack";

        public const string MAGNETIC_GENERATOR = "magnetic_generator";

        public const string THERMAL_EMITTER = "thermal_emitter";

        public const string ROCKET_INJECTOR = "rocket_injector";

        public const string NEURO_RELAXANT = "neuro_relaxant";

        public const string RIPPER = "ripper";

        public const string ACID_GLAND = "acid_gland";

        public const string WEB_GLAND = "web_gland";

        public const string WARP_ACCELERATOR = "warp_accelerator";
    }

    /// <summary>
    /// The implicit values are None 0, Creature 1 and Obstacle 2, so Creature|Obstacle is 3. A
    /// fourth member without an explicit value would also get 3 and collide with that combination.
    /// </summary>
    [Flags]
    public enum AiTargetType
    {
        None,
        Creature,
        Obstacle
    }

    public enum AmmoBallisticType
    {
        Ballistic,
        Richoshet,
        Flame,
        ToxicFlame
    }

    /// <summary>
    /// Maps one animation type to its clip. It is marked Serializable so Unity can store it in
    /// lists and inspector fields.
    /// </summary>
    [Serializable]
    public struct AnimationClipMapping
    {
        public AnimationType AnimationType;
        public AnimationClip Clip;
    }

    /// <summary>
    /// Groups a list of clip mappings under a single hand grip.
    /// </summary>
    [Serializable]
    public struct AnimationCollection
    {
        public HandsGrip Grip;
        public List<AnimationClipMapping> Clips;
    }

    public enum AnimationType
    {
        None,
        Attack,
        Death,
        Fire,
        Idle,
        Reloading,
        TakeHit,
        Walk
    }

    /// <summary>
    /// Links an armor type string to its prefab list.
    /// </summary>
    [Serializable]
    public struct ArmorArchType
    {
        public string ArmorType;
        public List<GameObject> Prefabs;
    }

    public enum ArmorClass
    {
        None,
        Cloth,
        HardCloth,
        LightArmor,
        MediumArmor,
        HeavyArmor,
        PowerArmor
    }

    /// <summary>
    /// Selects a texture by pairing an armor type string with a part string.
    /// </summary>
    [Serializable]
    public struct ArmorPartInfo
    {
        public string ArmorType;
        public string ArmorPart;
        public Texture Texture;
    }

    public enum ArmorSubClass
    {
        None,
        Default,
        Quasi
    }

    /// <summary>
    /// Each Quasi member equals its plain counterpart plus 7. Body 1 matches QuasiBody 8, and
    /// Utility 7 matches QuasiUtility 14. Disabled is 15.
    /// </summary>
    public enum AugmentationClass
    {
        None,
        Body,
        Melee,
        Ranged,
        Weapon,
        Active,
        Passive,
        Utility,
        QuasiBody,
        QuasiMelee,
        QuasiRanged,
        QuasiWeapon,
        QuasiActive,
        QuasiPassive,
        QuasiUtility,
        Disabled
    }

    /// <summary>
    /// Pairs the tileset of a neighbour with the decal tileset that goes with it.
    /// </summary>
    [Serializable]
    public struct AutoDecalMatchPattern
    {
        public BaseTileset NeighboorTileset;
        public BaseTileset AutoDecalTileset;
    }

    /// <summary>
    /// Values run from 0 to 3. The number in each name is one more than its integer.
    /// </summary>
    public enum BackpackSize
    {
        X1,
        X2,
        X3,
        X4
    }

    public enum CameraMode
    {
        None,
        BorderMove,
        PlayerMoving,
        Shaking,
        ShuttleFollow,
        ObstacleInteraction,
        GameFinished,
        CutScene
    }

    public enum ClearBrushType
    {
        All,
        Sys,
        Monster,
        Object,
        Item,
        Decals
    }

    /// <summary>
    /// Move is 0, so an unset CmdType field reads as Move.
    /// </summary>
    public enum CmdType
    {
        Move,
        TakeItem,
        Shoot,
        ReloadWeapon,
        SwapWeapon,
        UseVestSlot,
        InteractObstacle,
        CloseDoor,
        ShowDoorActionsList,
        ShowOptionsMonster,
        ThrowCommand,
        MeleeObject,
        ChangeFiremode,
        ChangeSpeedMode,
        ActivateUltimatePerk,
        PlaceObject,
        PushAlly
    }

    /// <summary>
    /// Because None is -1, Drop takes 0. As a result, default(ContextMenuCommand) is Drop, not
    /// None.
    /// </summary>
    public enum ContextMenuCommand
    {
        None = -1,
        Drop,
        Take,
        Equip,
        Unequip,
        Use,
        Reload,
        UnloadAmmo,
        Eat,
        FixWound,
        Amputate,
        Disassemble,
        DisassembleAll,
        DisassembleX1,
        Repair,
        UnlockDatadisk,
        SpillOnTheFloorX1,
        SpillOnTheFloorX5,
        ApplySkull,
        RemoveSkull,
        RemoveFire,
        Take_To_Drag,
        Augment,
        RemoveAugmentation,
        Implant,
        RemoveImplants
    }

    public enum CoverBehave
    {
        None,
        TakeCoverOneTurn
    }

    /// <summary>
    /// Backed by short, with each member a distinct bit from 1 to 128. Members combine with |. For
    /// example, PlayerAlliance|Traitors is 17, and it is tested with &amp; or HasFlag.
    /// </summary>
    [Flags]
    public enum CreatureAlliance : short
    {
        None = 0,
        PlayerAlliance = 1,
        VictimFaction = 2,
        BeneficiaryFaction = 4,
        BramfaturaFerals = 8,
        Traitors = 16,
        Type6 = 32,
        Type7 = 64,
        Type8 = 128
    }

    /// <summary>
    /// Each name equals 2 raised to the member's value: X1 is 0, X2 is 1, X4 is 2 and X8 is 3.
    /// </summary>
    public enum CreatureAnimationSpeed
    {
        X1,
        X2,
        X4,
        X8
    }

    public enum CreatureClass
    {
        None,
        Human,
        Quasimorph,
        QuasimorphBaron,
        Cyborg,
        Fauna,
        Illusion
    }

    /// <summary>
    /// None is -1, so Slow is 0 and is the default of an unset field.
    /// </summary>
    public enum CreatureMovementState
    {
        None = -1,
        Slow,
        Normal,
        Run
    }

    /// <summary>
    /// The values run from None 0 to Roots 14.
    /// </summary>
    public enum CreatureVisualState
    {
        None,
        Stun,
        Sleep,
        Frozen,
        Shock,
        Poisoned,
        Bleed,
        Burning,
        Phantom,
        Matrix,
        Shielding,
        EtherealBarrier,
        WarpOut,
        WarpIn,
        Roots
    }

    /// <summary>
    /// The alliance is a flags value, so it may hold several factions at once.
    /// </summary>
    public struct DamageRequestCreature
    {
        public int TargetNameTagId;
        public CreatureAlliance CreatureTargetAlliance;
    }

    /// <summary>
    /// ProductionItem is 0 and is therefore the default value.
    /// </summary>
    public enum DatadiskUnlockType
    {
        ProductionItem,
        Mercenary,
        MercenaryClass
    }
}
