/*
 * Console command that deletes the disclaimer_showed key from Unity PlayerPrefs and saves at once,
 * so the stored flag no longer exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("resetdisclaimer")]
    public class ResetDisclaimerCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly GameCamera _gameCamera;
        [Inject] private readonly StoryTriggers _storyTriggers;

        public static string Help(string command, bool verbose)
        {
            return "Reset disclaimer window showed flag.";
        }

        public string Execute(string[] tokens)
        {
            PlayerPrefs.DeleteKey("disclaimer_showed");
            // PlayerPrefs.Save writes the change immediately instead of waiting for the
            // application to quit, so the deletion persists even if the game does not exit
            // normally.
            PlayerPrefs.Save();
            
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
