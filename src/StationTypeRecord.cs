/*
 * Config row for a station type, listing item drop categories and weights per item, armor and
 * weapon class.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StationTypeRecord : ConfigTableRecord
    {
        public List<string> ItemDropCategories { get; set; }
        public Dictionary<ItemClass, float> FactionItemClassWeight { get; set; }
        public Dictionary<ArmorClass, float> FactionArmorClassWeight { get; set; }
        public Dictionary<WeaponClass, float> FactionWeaponClassWeight { get; set; }
    }
}
