/*
 * Console command that sets the level of the player's morphineAddiction status effect. If the
 * player does not have the effect yet, it is applied first, and the dungeon HUD is refreshed
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("morphine")]
    public class MorphineCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Set morphine addiction level.";
        }

        public string Execute(string[] tokens)
        {
            // With no argument the level becomes 0; a non-numeric argument makes Convert.ToInt32
            // throw a FormatException before the effect is touched.
            var morphineDoze = tokens.Length > 0 ? System.Convert.ToInt32(tokens[0]) : 0;
            var player = _creatures.Player;
            var effect = StatusEffectsSystem.FindById(player.CreatureData.EffectsController, "morphineAddiction");

            if (effect == null)
            {
                StatusEffectsSystem.ApplyStatusEffect("morphineAddiction", player.CreatureData.EffectsController);
                // The effect is looked up again after it is applied, so the level below is set on
                // the instance that the effects controller now holds.
                effect = StatusEffectsSystem.FindById(player.CreatureData.EffectsController, "morphineAddiction");
            }

            effect.Level = morphineDoze;

            UI.Get<DungeonHudScreen>().RefreshAllHud();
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
