using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Config row of an alliance: whom its factions trade with, whether its members may fight each
    /// other, and the faction type a faction takes when it joins.
    /// </summary>
    public class AllianceRecord : ConfigTableRecord
    {
        public List<string> TradeFactionLists { get; set; }
        public bool AllowStrife { get; set; }
        public FactionType DefaultFactionType { get; set; }
    }
}
