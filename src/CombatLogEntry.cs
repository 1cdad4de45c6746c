/*
 * Defines combat log entry types whose [Save] fields store who and what was involved. Each type
 * builds its display line by fetching a localized template and replacing %NAME% placeholders.
 * Creatures are passed through FormatHelper.Localize, while names of ids are found by composing
 * localization keys from the stored strings and are often colour-wrapped.
 */
namespace MELLAFEN;

public class TurnAllyLogEntry : CombatLogEntry
{
	[Save]
	public CombatLogCreatureInfo Ally;

	[Save]
	public CombatLogCreatureInfo Leader;

	public override string GetFormattedOutput()
	{
		return Localization.Get("ui.combatlog.TurnAlly").Replace("%ALLY%", FormatHelper.Localize(Ally)).Replace("%LEADER%", FormatHelper.Localize(Leader));
	}
}
public class RangeAttackLogEntry : CombatLogEntry
{
	[Save]
	public CombatLogCreatureInfo Attacker;

	[Save]
	public CombatLogCreatureInfo Victim;

	[Save]
	public int FinalDmg;

	[Save]
	public string DmgType;

	[Save]
	public string WeaponId;

	/// <summary>
	/// The weapon name key is composed as "item." + WeaponId + ".name", so WeaponId "w" looks up
	/// "item.w.name". The damage-type key is "ui.damage." + DmgType. Both the damage type and the
	/// damage number are wrapped in yellow.
	/// </summary>
	public override string GetFormattedOutput()
	{
		return Localization.Get("ui.combatlog.RangeAttackWeapon").Replace("%ATTACKER%", FormatHelper.Localize(Attacker)).Replace("%VICTIM%", FormatHelper.Localize(Victim))
			.Replace("%DMGTYPE%", FormatHelper.WrapInColor(Localization.Get("ui.damage." + DmgType), Colors.Yellow))
			.Replace("%DMG%", FormatHelper.WrapInColor(FinalDmg.ToString(), Colors.Yellow))
			.Replace("%WEAPON%", FormatHelper.WrapInColor(Localization.Get("item." + WeaponId + ".name"), Colors.White));
	}
}
public class ShockStunLogEntry : CombatLogEntry
{
	[Save]
	public CombatLogCreatureInfo Creature;

	public override string GetFormattedOutput()
	{
		return Localization.Get("ui.combatlog.ShockStun").Replace("%CREATURE%", FormatHelper.Localize(Creature));
	}
}
public class UltimateUsedLogEntry : CombatLogEntry
{
	[Save]
	public CombatLogCreatureInfo Creature;

	[Save]
	public string UltimateId;

	public override string GetFormattedOutput()
	{
		// This uses the "ui.combatlog.PactUsed" template, and the name is looked up under the
		// "perk." key prefix rather than an ultimate-specific one.
		return Localization.Get("ui.combatlog.PactUsed").Replace("%CREATURE%", FormatHelper.Localize(Creature)).Replace("%ULTIMATENAME%", FormatHelper.WrapInColor(Localization.Get("perk." + UltimateId + ".name"), Colors.White));
	}
}
public class WoundReceivedLogEntry : CombatLogEntry
{
	[Save]
	public CombatLogCreatureInfo Victim;

	[Save]
	public string WoundSlotId;

	[Save]
	public string DmgType;

	[Save]
	public WoundCategory WoundCategory;

	public override string GetFormattedOutput()
	{
		// The category picks both the template and the key shape. Amputation names the wound slot
		// itself. Minor and Normal name the wound, building the key from the damage type and the
		// slot record's NatureType.
		WoundCategory woundCategory = WoundCategory;
		switch (woundCategory)
		{
		case MELLAFEN.WoundCategory.Amputation:
			return Localization.Get("ui.combatlog.AmputationReceived").Replace("%CREATURE%", FormatHelper.Localize(Victim)).Replace("%WOUNDSLOTNAME%", FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(Localization.Get("woundslot." + WoundSlotId + ".name")), Colors.White));
		case MELLAFEN.WoundCategory.Minor:
		{
			// The extra "minor." segment is the only difference from the Normal branch. For
			// example, DmgType "d" and NatureType "n" give "wound.minor.d.n.name", while Normal
			// gives "wound.d.n.name".
			WoundSlotRecord record = Data.WoundSlots.GetRecord(WoundSlotId, true);
			return Localization.Get("ui.combatlog.WoundReceived").Replace("%CREATURE%", FormatHelper.Localize(Victim)).Replace("%WOUNDNAME%", FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(Localization.Get("wound.minor." + DmgType + "." + record.NatureType + ".name")), Colors.White));
		}
		case MELLAFEN.WoundCategory.Normal:
		{
			WoundSlotRecord record = Data.WoundSlots.GetRecord(WoundSlotId, true);
			return Localization.Get("ui.combatlog.WoundReceived").Replace("%CREATURE%", FormatHelper.Localize(Victim)).Replace("%WOUNDNAME%", FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(Localization.Get("wound." + DmgType + "." + record.NatureType + ".name")), Colors.White));
		}
		// Any other category produces no log text.
		default:
			return string.Empty;
		}
	}
}
