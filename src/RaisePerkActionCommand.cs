/*
 * Console command that raises a perk level-up action of a given type on the player a given number
 * of times, with one RaisePerkAction call per repetition.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("perkaction")]
    public class RaisePerkActionCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Raises perk levelup action of specific type. Syntax: perkaction <levelup_type> <n>";
        }

        public string Execute(string[] tokens)
        {
            // With no arguments the type defaults to Combat. Enum.Parse is case-sensitive here, so
            // the name must match a member exactly.
            var type = tokens.Length > 0 ? System.Enum.Parse<PerkLevelUpActionType>(tokens[0]) : PerkLevelUpActionType.Combat;
            // The count is read only when exactly two tokens are given and is otherwise 1; a count
            // of 0 or less runs the loop zero times.
            var howMuch = tokens.Length == 2 ? ParseHelper.ParseInt(tokens[1]) : 1;

            for (var i = 0; i < howMuch; i++)
            {
                _creatures.Player.RaisePerkAction(type);
            }

            return "done!";
        }

        // ReSharper disable once UnusedParameter.Global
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
