/*
 * Config table row carrying cargo tab filter settings; unlike MagnumCargoTab, none of its members
 * has an initializer.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class MagnumCargoTabRecord : ConfigTableRecord
    {
        public List<ItemClass> ExcludeFilter { get; set; }
        public bool IncludeToSort            { get; set; }
        public bool IncludeMeleeWeapon       { get; set; }
        public bool IncludeRangeWeapon       { get; set; }
    }
}
