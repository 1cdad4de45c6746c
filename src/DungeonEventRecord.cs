using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Event that can happen in a raid location. Empty StationTypes or Bramfaturas match any;
    /// SkipIfVictims lists victim factions for which the event is never drawn. PointsRange is the
    /// budget the event spends (units, items or despawned items).
    /// </summary>
    public class DungeonEventRecord : IngameEventRecord
    {
        public List<string> StationTypes { get; set; }

        public List<string> Bramfaturas { get; set; }

        public List<string> SkipIfVictims { get; set; }

        public IntRange PointsRange { get; set; }
    }
}
