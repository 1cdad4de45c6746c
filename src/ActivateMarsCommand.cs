/*
 * Console command "mars" that renames every station and mission whose bramfatura id is
 * "Mars_Sleeping" to "Mars_Awakened", then reveals two factions through
 * FactionSystem.RevealFaction. The static members return fixed help text, null for autocomplete
 * and true for both availability checks.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("mars")]
    public class ActivateMarsCommand
    {
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly TravelMetadata _travelMetadata;
        [Inject] private readonly SpaceTime _spaceTime;

        public static string Help(string command, bool verbose)
        {
            return "Activate mars bramfatura.";
        }

        public string Execute(string[] tokens)
        {
            // Only exact matches of the sleeping id are rewritten and every other id is left
            // alone, so running the command a second time changes nothing in these two loops.
            foreach (var station in _stations.Values)
            {
                if (station.BramfaturaId == "Mars_Sleeping")
                {
                 station.BramfaturaId = "Mars_Awakened";   
                }
            }
            foreach (var mission in _missions.Values)
            {
                if (mission.BramfaturaId == "Mars_Sleeping")
                {
                    mission.BramfaturaId = "Mars_Awakened";   
                }
            }
            
            // Each call passes a faction id and a second id; the second call also passes 50, an
            // argument the first call does not pass.
            FactionSystem.RevealFaction(_factions, _missions, _stations, _travelMetadata,
                _spaceTime, "SheduThousand", "SinkholeOasis");
            
            FactionSystem.RevealFaction(_factions, _missions, _stations, _travelMetadata,
                _spaceTime, "XiomaraMasks", "LouhiCity", 50);

            return "done!";
        }

        public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
        {
            return null;
        }

        public static bool IsAvailable()
        {
            return true;
        }

        public static bool ShowInHelpAndAutocomplete()
        {
            return true;
        }
    }
}
