/*
 * Console command that sets the player's pain threshold to a given level, or to its maximum when
 * no level is given, and then refreshes the HUD effects and the health display.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("pain")]
    public class PainCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Set player pain threshold level. Syntax: pain <pain_level>";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            // Defaults to PainThreshold.MaxLevel: for example, pain alone sets the maximum, and
            // pain 2 sets level 2.
            var painLevel = tokens.Length > 0 ? System.Convert.ToInt32(tokens[0]) : player.CreatureData.PainThreshold.MaxLevel;
            player.CreatureData.PainThreshold.SetLevelForDebugPurposes(painLevel);
            // Both HUD refreshes run after the level is set, so they read the new value.
            UI.Get<DungeonHudScreen>().Effects.EffectsControllerOnTick();
            UI.Get<DungeonHudScreen>().RefreshHealth();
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
