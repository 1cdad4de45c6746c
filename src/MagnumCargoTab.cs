/*
 * Saved settings of one cargo tab: its name, excluded item classes, and flags, all true by
 * default, for sorting and for melee and ranged weapons.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class MagnumCargoTab
    {
        [Save] public string Name;
        
        [Save] public List<ItemClass> ExcludeFilter            = new List<ItemClass>();
        [Save] public bool IncludeToSort                       = true;
        [Save] public bool IncludeMeleeWeapon                  = true;
        [Save] public bool IncludeRangeWeapon                  = true;
    }
}
