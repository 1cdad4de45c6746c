/*
 * Config table row describing a space object: its availability, parent, type, bramfatura presence
 * and item drop settings.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class SpaceObjectRecord : ConfigTableRecord
    {
        /// <summary>
        /// SpaceObjects uses this as the default availability when no saved value exists.
        /// </summary>
        public bool Available { get; set; }
        
        public string ParentId { get; set; }
        public SpaceObjectType SpaceObjectType { get; set; }
        public int RootNeighbourIndex { get; set; }

        public bool ExistInBramfatura { get; set; }
        public string BramfaturaId { get; set; }

        public List<string> ItemDropCategories { get; set; }
        public List<ItemClass> ForbiddenItemClasses { get; set; }
    }
}
