/*
 * Holds one configuration-table row of per-class mob settings as plain settable properties with no
 * behaviour of its own. Equipment slots, extra items, augmentations and implants are each
 * described by a range, a map from a class enum to a float, or a list of ids.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
  public class MobClassRecord : ConfigTableRecord
  {
    /// <summary>
    /// No property here has an initializer, so unset lists and dictionaries stay null and readers
    /// must allow for that.
    /// </summary>
    public List<string> BodyTypes { get; set; }
    public string PortraitId { get; set; }
    public string VoiceBank { get; set; }
    public string AiPresetId { get; set; }
    public int EquipmentTechLevelBonus { get; set; }
    public Dictionary<string, float> ItemCategoriesWhitelist { get; set; }
    public IntRange ItemConditionPercent { get; set; }
    /// <summary>
    /// Each slot map pairs a class with a float; the four armour slots below share this shape with
    /// ArmorClass keys.
    /// </summary>
    public Dictionary<WeaponClass, float> PrimaryWeapon { get; set; }
    public Dictionary<WeaponClass, float> SecondaryWeapon { get; set; }
    public Dictionary<ArmorClass, float> Head { get; set; }
    public Dictionary<ArmorClass, float> Armor { get; set; }
    public Dictionary<ArmorClass, float> Leggings { get; set; }
    public Dictionary<ArmorClass, float> Boots { get; set; }
    public IntRange AdditAmmo { get; set; }
    public IntRange AdditItemCount { get; set; }
    public Dictionary<ItemClass, float> AdditItemClasses { get; set; }
    public List<string> GrantedItems { get; set; }
    public int Los { get; set; }
    public int HealthMod { get; set; }
    public int PainLimitMod { get; set; }
    public int PainRegenMod { get; set; }
    public DmgInfo MeleeDamageMod { get; set; }
    public List<DmgResist> ResistMod { get; set; }
    public float MeleeAccuracyMod { get; set; }
    public float RangeAccuracyMod { get; set; }
    public float DodgeMod { get; set; }
    public int ActionPointsMod { get; set; }
    public float MutateBonusChance { get; set; }
    public List<string> AdditImmunity { get; set; }
    public bool AllowEccolapse { get; set; }
    public bool AllowMutate { get; set; }
    public string DefaultItemFactionTag { get; set; }
    /// <summary>
    /// Augmentations and implants each pair a count range with a class map, and their granted ids
    /// sit in separate lists.
    /// </summary>
    public IntRange AugCount { get; set; }
    public Dictionary<AugmentationClass, float> AugmentationClasses { get; set; }
    public IntRange ImplantCount { get; set; }
    public Dictionary<AugmentationClass, float> ImplantClasses { get; set; }
    public List<string> GrantedAugmentations { get; set; }
    public List<string> GrantedImplants { get; set; }
  }
}
