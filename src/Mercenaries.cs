/*
 * Saved roster of mercenaries, with the profile and class ids unlocked so far and a
 * string-to-string map. Lookups scan Values in order and compare ProfileId.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class Mercenaries : IWrapTypeOnSave
    {
        /// <summary>
        /// Recomputed on every read. It returns the first mercenary in Values whose state is
        /// InRaid, or null.
        /// </summary>
        public Mercenary MercenaryInRaid
        {
            get
            {
                foreach (var mercenary in Values)
                {
                    if (mercenary.State == MercenaryState.InRaid)
                    {
                        return mercenary;
                    }
                }

                return null;
            }
        }

        [Save] public Mercenary MutatedQuasimorph;
        [Save] public Mercenary ChangedMercenary;
        [Save] public List<string> UnlockedMercenaries = new List<string>();
        [Save] public List<string> UnlockedClasses = new List<string>();
        [Save] public List<Mercenary> Values = new List<Mercenary>();
        [Save] public Dictionary<string, string> MercToUltimateSkulls = new Dictionary<string, string>();

        /// <summary>
        /// Returns the first mercenary whose ProfileId equals id, or null; IsMercenaryExist runs
        /// the same test and returns a bool.
        /// </summary>
        public Mercenary Get(string id)
        {
            foreach (var mercenary in Values)
            {
                if (mercenary.ProfileId == id)
                {
                    return mercenary;
                }
            }

            return null;
        }

        public bool IsMercenaryExist(string profileId)
        {
            foreach (var merc in Values)
            {
                if (merc.ProfileId == profileId)
                    return true;
            }
            return false;
        }
    }
}
