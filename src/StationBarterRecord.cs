/*
 * A config table record with two item-id lists for each of the Corp, CivRes, Quasi and Pirates
 * groups: the items that group produces and the items it additionally consumes.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StationBarterRecord : ConfigTableRecord
    {
        public List<string> CorpProduceItems { get; set; }
        public List<string> CorpAdditionalConsumeItems { get; set; }
        public List<string> CivResProduceItems { get; set; }
        public List<string> CivResAdditionalConsumeItems { get; set; }
        public List<string> QuasiProduceItems { get; set; }
        public List<string> QuasiAdditionalConsumeItems { get; set; }
        public List<string> PiratesProduceItems { get; set; }
        public List<string> PiratesAdditionalConsumeItems { get; set; }
    }
}
