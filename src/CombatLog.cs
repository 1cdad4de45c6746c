/*
 * Holds the saved list of combat log entries and the entry types that turn themselves into display
 * text. Each entry saves only ids, numbers and creature info. GetFormattedOutput builds the text
 * when it is called: it fetches a localized template and replaces its %...% placeholders, and
 * FormatHelper colors the inserted values. Because of this, the text shown follows the
 * localization active at display time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Registered in state. StartMission and VisitStation in SpaceGameMode call Clear, so each raid
    /// or station visit begins with an empty log.
    /// </summary>
    [RegisterInState]
    public class CombatLog : IWrapTypeOnSave
    {
        public void Clear() => Values.Clear();
        
        /// <summary>
        /// Holds instances of the different entry subclasses in the order they were added; each
        /// entry formats itself.
        /// </summary>
        [Save]
        public List<CombatLogEntry> Values = new List<CombatLogEntry>();
    }

    /// <summary>
    /// Base entry. TurnIndex is saved but is not used by any formatting shown here. The base output
    /// is an empty string, so an entry type that does not override GetFormattedOutput shows
    /// nothing.
    /// </summary>
    public class CombatLogEntry : IWrapTypeOnSave
    {
        [Save]
        public int TurnIndex;
        
        public virtual string GetFormattedOutput() => string.Empty;
    }
    
    /// <summary>
    /// This entry and the other single-creature entries differ only by template key; each fills
    /// only %CREATURE% with the localized creature info.
    /// </summary>
    public class CommonStunLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.CommonMissAP").Replace("%CREATURE%", FormatHelper.Localize(this.Creature));
    }
    
    public class CreatureOverheatLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.CreatureOverheat").Replace("%CREATURE%", FormatHelper.Localize(this.Creature));
    }
    
    public class CreatureVommitingLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.CreatureVommiting").Replace("%CREATURE%", FormatHelper.Localize(this.Creature));
    }
    
    public class ExplosionDmgReceivedLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        [Save]
        public int FinalDmg;
        [Save]
        public string DmgType;
        
        /// <summary>
        /// %DMGTYPE% becomes the text under key "ui.damage." plus DmgType; for example, DmgType "x"
        /// looks up "ui.damage.x". That text and FinalDmg are both wrapped in yellow.
        /// </summary>
        public override string GetFormattedOutput() => 
            Localization.Get("ui.combatlog.ExplosionDmgReceived")
            .Replace("%CREATURE%", FormatHelper.Localize(this.Creature))
            .Replace("%DMGTYPE%", FormatHelper.WrapInColor(Localization.Get("ui.damage." + this.DmgType), Colors.Yellow))
            .Replace("%DMG%", FormatHelper.WrapInColor(this.FinalDmg.ToString(), Colors.Yellow));
    }
    
    public class FrozenStunLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.FrozenStun").Replace("%CREATURE%", FormatHelper.Localize(this.Creature));
    }
    
    public class GrenadeThrowedLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        [Save]
        public string GrenadeId;
        
        /// <summary>
        /// The grenade name comes from key "item." + GrenadeId + ".name", shown in white; for
        /// example, GrenadeId "g1" looks up "item.g1.name".
        /// </summary>
        public override string GetFormattedOutput() => 
            Localization.Get("ui.combatlog.GrenadeAlarm")
            .Replace("%CREATURE%", FormatHelper.Localize(this.Creature))
            .Replace("%ITEMNAME%", FormatHelper.WrapInColor(Localization.Get("item." + GrenadeId + ".name"), Colors.White));
    }
    
    public class HazardDmgReceivedLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        [Save]
        public int FinalDmg;
        [Save]
        public string DmgType;
        
        /// <summary>
        /// Follows the same replacement steps as ExplosionDmgReceivedLogEntry, using its own
        /// template key.
        /// </summary>
        public override string GetFormattedOutput() =>
            Localization.Get("ui.combatlog.HazardDmgRecevied")
            .Replace("%CREATURE%", FormatHelper.Localize(this.Creature))
            .Replace("%DMGTYPE%", FormatHelper.WrapInColor(Localization.Get("ui.damage." + this.DmgType), Colors.Yellow))
            .Replace("%DMG%", FormatHelper.WrapInColor(this.FinalDmg.ToString(), Colors.Yellow));
    }
    
    public class ItemDroppedFromBackpackLogEntry : CombatLogEntry
    {
        [Save]
        public string ItemId;
        
        /// <summary>
        /// Has no creature placeholder; only %ITEMNAME% is filled, with the item name in white.
        /// </summary>
        public override string GetFormattedOutput() =>
            Localization.Get("ui.combatlog.BackpackItemDrop")
            .Replace("%ITEMNAME%", FormatHelper.WrapInColor(Localization.Get("item." + this.ItemId + ".name"), Colors.White));
    }
    
    public class MeleeAttackLogEntry : CombatLogEntry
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
        /// Chooses the template by WeaponId. A null or empty id uses MeleeAttackBare with no
        /// %WEAPON% replacement. Any other id uses MeleeAttackWeapon, which also fills %WEAPON%
        /// with the weapon name in white.
        /// </summary>
        public override string GetFormattedOutput()
        {
            if(string.IsNullOrEmpty(WeaponId))
            {
                return Localization.Get("ui.combatlog.MeleeAttackBare")
                   .Replace("%ATTACKER%", FormatHelper.Localize(Attacker))
                   .Replace("%VICTIM%", FormatHelper.Localize(Victim))
                   .Replace("%DMGTYPE%", FormatHelper.WrapInColor(Localization.Get("ui.damage." + DmgType), Colors.Yellow))
                   .Replace("%DMG%", FormatHelper.WrapInColor(FinalDmg.ToString(), Colors.Yellow));
            }
            return Localization.Get("ui.combatlog.MeleeAttackWeapon")
            .Replace("%ATTACKER%", FormatHelper.Localize(Attacker))
            .Replace("%VICTIM%", FormatHelper.Localize(Victim))
            .Replace("%DMGTYPE%", FormatHelper.WrapInColor(Localization.Get("ui.damage." + DmgType), Colors.Yellow))
            .Replace("%DMG%", FormatHelper.WrapInColor(FinalDmg.ToString(), Colors.Yellow))
            .Replace("%WEAPON%", FormatHelper.WrapInColor(Localization.Get("item." + WeaponId + ".name"), Colors.White));
        }
    }
    
    public class MessageLogEntry : CombatLogEntry
    {
        [Save]
        public string MessageTag { get; set; }
        [Save]
        public Color Color { get; set; }
        
        /// <summary>
        /// MessageTag is used directly as the localization key, and the whole text takes the saved
        /// Color instead of a fixed one.
        /// </summary>
        public override string GetFormattedOutput() =>FormatHelper.WrapInColor(Localization.Get(MessageTag), Color);
        
    }
    
    public class MonsterDeathLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Victim;
        /// <summary>
        /// Reads Victim, not Creature, but fills the same %CREATURE% placeholder.
        /// </summary>
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.MonsterDied").Replace("%CREATURE%", FormatHelper.Localize(Victim));
    }
    
    public class PainStunLogEntry : CombatLogEntry
    {
        [Save]
        public CombatLogCreatureInfo Creature;
        public override string GetFormattedOutput() => Localization.Get("ui.combatlog.PainStun").Replace("%CREATURE%", FormatHelper.Localize(Creature));
    }
    
    public class PlayerDeathLogEntry : CombatLogEntry
    {
        [Save]
        public HealthInfo.DeathReason DeathReason;
        [Save]
        public string AgentName;

        /// <summary>
        /// Builds the game-over line. SafeFormat inserts the agent name, upper-cased and yellow,
        /// into the reason template. A space and the ui.gameover.rest text are appended, and the
        /// whole line is wrapped in red. The reason key uses the enum member name, so
        /// DeathReason.None looks up "ui.gameover.reason.None".
        /// </summary>
        public override string GetFormattedOutput()
        {
            string agent = FormatHelper.WrapInColor(AgentName.ToUpper(), Colors.Yellow);
            string reason = Localization.Get("ui.gameover.reason." + DeathReason);
            string s = FormatHelper.SafeFormat(reason, agent);
            s += " " + Localization.Get("ui.gameover.rest");
            return FormatHelper.WrapInColor(s, Colors.Red);
        }
    }
}
