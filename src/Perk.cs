/*
 * Saved state of one perk owned by a character: its id, type, the next perk in its chain,
 * experience progress and parameters. Initialize copies these from a PerkRecord and scales the
 * experience cap by difficulty. AddExp then advances toward the cap. Parameter lookups search by
 * name, and weapon checks re-read the record from Data.Perks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class Perk
    {
        [Save] 
        public string PerkId;

        [Save] 
        public string NextPerkId;

        [Save] 
        public PerkLevelUpActionType LevelUpActionType;

        [Save] 
        public int CurrentExp;

        [Save] 
        public int ExpPerAction;

        [Save] 
        public int MaxExp;

        [Save] 
        public PerkType PerkType;

        public bool IsTrigger => PerkType == PerkType.Trigger;

        [Save] 
        public List<PerkParameter> Parameters = new List<PerkParameter>();

        /// <summary>
        /// The parameter list is new, but its PerkParameter objects are the record's own. MaxExp is
        /// scaled by the difficulty preset and rounded; for example, 100 with ExpMult 1.5 gives
        /// 150.
        /// </summary>
        public void Initialize(PerkRecord perkRecord, Difficulty difficulty)
        {
            Parameters.Clear();
            Parameters.AddRange(perkRecord.Parameters);
            
            PerkId = perkRecord.Id;
            PerkType = perkRecord.PerkType;
            NextPerkId = perkRecord.NextPerkId;
            LevelUpActionType = perkRecord.LevelUpActionType;
            CurrentExp = 0;
            MaxExp = Mathf.RoundToInt(perkRecord.ExpToLevelUp * difficulty.Preset.ExpMult);
            ExpPerAction = perkRecord.ExpPointsPerAction;
        }

        /// <summary>
        /// A val of -1 means "use ExpPerAction", so -1 itself can never be added. With ExpPerAction
        /// 10 and modifier 1.5, 15 is added. Progress is clamped at MaxExp, and the method returns
        /// true once the cap is reached. Mathf.RoundToInt rounds .5 to the nearest even number.
        /// </summary>
        public bool AddExp(int val = -1, float modifier = 1.0f)
        {
            if (val == -1)
            {
                val = ExpPerAction;
            }

            CurrentExp += Mathf.RoundToInt(val * modifier);
            
            if (CurrentExp > MaxExp)
            {
                CurrentExp = MaxExp;
            }
            
            return CurrentExp >= MaxExp;
        }

        public void ResetExp()
        {
            CurrentExp = 0;
        }
        public bool HasParameter(string name)
        {
            foreach (PerkParameter perkParameter in Parameters)
            {
                if (perkParameter.Name.Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing name gives a fresh PerkParameter with a null Name and zero, false or null
        /// values rather than null.
        /// </summary>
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

        /// <summary>
        /// An empty limit list means the perk works with every weapon class. Each call fetches the
        /// record again by PerkId.
        /// </summary>
        public bool IsMatchWeaponClass(WeaponClass weaponClass)
        {
            PerkRecord perkRecord = Data.Perks.GetRecord(PerkId, true);
            
            if (perkRecord.ActiveWeaponClassLimit.Count == 0)
            {
                return true;
            }

            return perkRecord.ActiveWeaponClassLimit.IndexOf(weaponClass) != -1;
        }

        public bool IsMatchWeaponSubclass(WeaponSubClass weaponSubclass)
        {
            PerkRecord perkRecord = Data.Perks.GetRecord(PerkId, true);

            if (perkRecord.ActiveWeaponSubClassLimit.Count == 0)
            {
                return true;
            }

            return perkRecord.ActiveWeaponSubClassLimit.IndexOf(weaponSubclass) != -1;
        }
    }
}
