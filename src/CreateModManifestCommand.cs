/*
 * Console command mod_createmanifest: validates the unique mod name, asks UserModSystem to create
 * a mod template at the content path and returns a red or green status line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("mod_createmanifest")]
    public class CreateModManifestCommand
    {
        [Inject] private readonly UserMods _userMods;
        
        public static string Help(string command, bool verbose)
        {
            return "Create mod manifest on a given path. Syntax: mod_createmanifest <unique_mod_name> <contentPath>";
        }

        public string Execute(string[] tokens)
        {
            var uniqueModName = tokens[0];
            var contentPath = tokens[1];

            // The name check comes first, so an invalid name never reaches CreateModTemplate; the
            // red message states the rule of letters, numbers or underscore only.
            if (!UserModSystem.IsValidModUniqueName(uniqueModName))
            {
                return FormatHelper.WrapInColor($"Failed create Mod {contentPath}, invalid uniqueModName. Must contain only letters, numbers or underscore.",
                    Color.red);
            }
            
            // CreateModTemplate reports failure only through its bool result, and the console then
            // shows a red message pointing to the log file.
            var success = UserModSystem.CreateModTemplate(uniqueModName, contentPath);
            if (!success)
            {
                return FormatHelper.WrapInColor("Failed create manifest for unknown reasons, see log file.", Color.red);
            }
            
            // Success is shown in green together with the content path.
            return FormatHelper.WrapInColor("Manifest on path " + contentPath + " created.", Color.green);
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
