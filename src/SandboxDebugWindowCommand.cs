/*
 * Console command that toggles the sandbox debug window: it hides the window if it is showing, and
 * otherwise hides the developer console and shows the window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("sandbox")]
    public class SandboxDebugWindowCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Shows sandbox debug window.";
        }

        public string Execute(string[] tokens)
        {
            if (UI.IsShowing<SandboxDebugWindow>())
            {
                UI.Hide<SandboxDebugWindow>();
            }
            else
            {
                // The console is hidden first, and the window is then shown through UI.Chain, so
                // the two are not left open together.
                UI.Hide<DevConsole>();
                UI.Chain<SandboxDebugWindow>().Show();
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
