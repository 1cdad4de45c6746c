/*
 * Config record for a mercenary class. Clone returns a memberwise copy under a new id with its own
 * deep copy of PerkIds, so editing the clone's perk list leaves the source untouched.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class MercenaryClassRecord : ConfigTableRecord
    {
        public int ModifyStartCost { get; set; }
        public float ModifyStep { get; set; }
        public List<string> PerkIds { get; set; }

        public MercenaryClassRecord Clone(string id)
        {
            var result = (MercenaryClassRecord)MemberwiseClone();
            result.Id = id;
            result.PerkIds = SerializationHelper.MakeDeepCopy(PerkIds);
            return result;
        }
    }
}
