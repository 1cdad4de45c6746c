/*
 * Config record for a faction questline: owning faction, a list of float and strategy string
 * pairs, and the next step to take on failure.
 */
using System;
using System.Collections.Generic;
namespace MELLAFEN
{
    public class FactionQuestlineRecord : ConfigTableRecord
    {
        public string FactionId { get; set; }
        public List<Tuple<float, string>> Strategies { get; set; }
        public string NextStepOnFail { get; set; }
    }
}
