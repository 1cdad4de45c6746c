/*
 * A plain data record for one body type configuration entry, extending ConfigTableRecord. It has
 * only auto-properties and no logic or validation, so values arrive exactly as they are assigned.
 */
using System.Collections.Generic;

namespace MELLAFEN;

public class BodyTypeRecord : ConfigTableRecord
{
	public string ActorId { get; set; }

	public CreatureClass CreatureClass { get; set; }

	public bool Eccolapse { get; set; }

	public string MutateBodyTypeId { get; set; }

	public int Health { get; set; }

	public int PainThresholdLimit { get; set; }

	public int PainThresholdRegen { get; set; }

	public DmgInfo MeleeDamage { get; set; }

	/// <summary>
	/// Like the other list properties here, this stays null until it is assigned; nothing in this
	/// class turns it into an empty list.
	/// </summary>
	public List<DmgResist> ResistSheet { get; set; }

	public List<string> WoundSlots { get; set; }

	public int BaseActionPoints { get; set; }

	/// <summary>
	/// None of the float properties is clamped or range-checked here, so whatever is loaded is
	/// stored as it stands.
	/// </summary>
	public float MeleeAccuracy { get; set; }

	public float RangeAccuracy { get; set; }

	public float Dodge { get; set; }

	public float MeleeThrowbackChance { get; set; }

	public float ReceiveAmputationChance { get; set; }

	public float ReceiveWoundChanceMult { get; set; }

	public float AttackWoundChanceMult { get; set; }

	public int QuazimorphosisReward { get; set; }

	public bool ScaleQuasimorphStats { get; set; }

	public bool IgnoreThrowback { get; set; }

	public bool HasInventoryWeaponSlots { get; set; }

	public bool HasInventoryEquipmentSlots { get; set; }

	/// <summary>
	/// The death explosion is described by three separate properties: radius, damage type and
	/// damage. Nothing here ties them together or checks them against each other.
	/// </summary>
	public int DeathExplosionRadius { get; set; }

	public string DeathExplosionDamageType { get; set; }

	public int DeathExplosionDamage { get; set; }

	public List<string> Immunity { get; set; }

	public bool Immobile { get; set; }

	public bool CanFly { get; set; }

	public List<string> HairTypesList { get; set; }

	public List<string> HairColorsList { get; set; }

	public string OverrideBareHandWeapon { get; set; }

	public bool WeaponRandomConditionCapacity { get; set; }
}
