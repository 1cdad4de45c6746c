/*
 * State-registered, saved list of factions, plus the ids of subscribed factions and locked
 * factions.
 */
using System.Collections.Generic;
using UnityEngine;
namespace MELLAFEN
{
    [RegisterInState]
    public class Factions : IWrapTypeOnSave
    {
        public bool IsEnabledFaction(Faction faction)
        {
            // A faction counts as enabled unless its id is in LockedFactions.
            return !this.LockedFactions.Contains(faction.Id);
        }
        public Faction Get(string factionId, bool logMissing = true)
        {
            // Linear scan that matches ids exactly and case-sensitively. It returns null when
            // nothing matches and logs an error unless logMissing is false.
            foreach (Faction faction in this.Values)
            {
                if (faction.Id.Equals(factionId))
                {
                    return faction;
                }
            }
            if (logMissing)
            {
                Debug.LogError("Failed GetFaction with id '" + FormatHelper.ToLog(factionId) + "'.");
            }
            return null;
        }
        [Save]
        public List<Faction> Values = new();
        [Save]
        public List<string> SubscribedFactions = new();
        [Save]
        public List<string> LockedFactions = new();
    }
}
