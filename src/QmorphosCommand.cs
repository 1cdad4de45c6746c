/*
 * Console command that writes the injected QmorphosController's QmorphosValue directly from its
 * first argument.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("qmorphos")]
    public class QmorphosCommand
    {
        [Inject] private readonly QmorphosController _qmorphosController;

        public static string Help(string command, bool verbose)
        {
            return "Set qmorphos level. Syntax: qmorphos <qmorphos_level>";
        }

        public string Execute(string[] tokens)
        {
            // With no argument the value is set to 0; for example, qmorphos 40 sets 40, and a
            // non-integer argument throws from Convert.ToInt32 before the value is written.
            var qmorphosValue = tokens.Length > 0 ? System.Convert.ToInt32(tokens[0]) : 0;
            _qmorphosController.QmorphosValue = qmorphosValue;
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
