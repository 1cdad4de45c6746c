/*
 * Config-table row defining a perk: its type, level-up action, weapon class limits, experience
 * amounts, next perk in the chain, parameters and AI usage. Get looks up a parameter the same way
 * Perk.Get does and returns an empty PerkParameter when none matches.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class PerkRecord : ConfigTableRecord
    {
        public PerkType PerkType { get; set; }
        public PerkLevelUpActionType LevelUpActionType { get; set; }
        public List<WeaponClass> ActiveWeaponClassLimit { get; set; }
        public List<WeaponSubClass> ActiveWeaponSubClassLimit { get; set; }
        public int ExpPointsPerAction { get; set; }
        public int ExpToLevelUp { get; set; }
        public string NextPerkId { get; set; }
        public List<PerkParameter> Parameters { get; set; }
        public PerkAIUsage AIUsage { get; set; }

        public PerkParameter Get(string name)
        {
            foreach (PerkParameter perkParameter in Parameters)
            {
                if (perkParameter.Name.Equals(name))
                {
                    return perkParameter;
                }
            }

            return new PerkParameter();
        }
    }
}
