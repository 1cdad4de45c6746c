/*
 * Saved, state-registered list of all stations plus the ids of deleted ones.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class Stations : IWrapTypeOnSave
    {
        [Save] public readonly List<Station> Values = new List<Station>();
        [Save] public readonly List<string> DeletedStationsIds = new List<string>();

        public Station Get(string stationId, bool logMissing = true)
        {
            // Linear scan with ordinal string equality that returns the first match. A null id
            // matches nothing. With logMissing false, the lookup returns null without logging an
            // error.
            foreach (var station in Values)
            {
                if (station.Id.Equals(stationId))
                {
                    return station;
                }
            }
            if(logMissing)  UnityEngine.Debug.LogError($"Failed GetStation with id '" + FormatHelper.ToLog(stationId) + "'.");
            return null;
        }
    }
}
