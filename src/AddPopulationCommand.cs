/*
 * Console command pop: looks up a station by id and passes the parsed integer to
 * StationSystem.AddPopulation, tagged with PopulationChangeReason.Console. A negative value is
 * passed on unchanged, which the help text describes as removing population.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("pop")]
    public class AddPopulationCommand
    {
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly ItemsPrices _itemsPrices;
        [Inject] private readonly MagnumProgression _magnumProgression;
        [Inject] private readonly PopulationDebugData _populationDebugData;

        public static string Help(string command, bool verbose)
        {
            return "Adds/Removes population on station. Syntax: pop <station_id> <population_value>";
        }


        public string Execute(string[] tokens)
        {
            // tokens[0] is the station id and tokens[1] the amount; with fewer than two tokens the
            // indexing throws.
            var id = tokens[0];
            var value = ParseHelper.ParseInt(tokens[1]);

            // The station from Get goes to AddPopulation without a null check here.
            var station = _stations.Get(id);

            StationSystem.AddPopulation(_populationDebugData, _factions, _spaceTime, _itemsPrices, _magnumProgression,
                station, value, PopulationChangeReason.Console);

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
