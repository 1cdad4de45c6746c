/*
 * Config record for a faction strategy: weighted procedural mission types, passive power gain and
 * its interval, win and fail condition lists, scenario and story mission ids, and tag and portrait
 * settings.
 */
using System;
using System.Collections.Generic;
namespace MELLAFEN
{
    public class FactionStrategyRecord : ConfigTableRecord
    {
        public List<Tuple<float, ProceduralMissionType>> ProcMissionWeights { get; set; }
        public int PassivePowerGain { get; set; }
        public int PassivePowerGainIntervalHours { get; set; }
        public List<PerkParameter> WinConditions { get; set; }
        public List<PerkParameter> FailConditions { get; set; }
        public List<PerkParameter> InstantFailConditions { get; set; }
        public string SpaceScenario { get; set; }
        public string SpaceScenarioOnFail { get; set; }
        public string StoryMissionId { get; set; }
        public string OverridenTag { get; set; }
        /// <summary>
        /// Falls back to the record Id when no non-empty override is set.
        /// </summary>
        public string Tag { get { return (!string.IsNullOrEmpty(this.OverridenTag) ? this.OverridenTag : this.Id); } }
        public string PortraitPostfix { get; set; }
    }
}
