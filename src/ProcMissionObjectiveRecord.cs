/*
 * Config-table row pairing beneficiary and victim faction types with the mission types they fit,
 * plus candidate monster, item and obstacle ids.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ProcMissionObjectiveRecord : ConfigTableRecord
    {
        public FactionType BeneficiaryFactionType { get; set; }
        public FactionType VictimFactionType { get; set; }
        public List<ProceduralMissionType> ValidProcMissionTypes { get; set; }
        public List<string> MonsterVariants { get; set; }
        public List<string> ItemVariants { get; set; }
        public List<string> ObstacleVariants { get; set; }
    }
}
