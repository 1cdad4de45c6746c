/*
 * Console command calc_hit_per_aps: asks FirearmSystem.GetAverageHits for the average hits of the
 * player's current weapon on the cell under the cursor, along with the hit chance and action-point
 * figure it used, and prints all three.
 */
using System.Collections.Generic;
using System.Globalization;

namespace MELLAFEN
{
    [ConsoleCommand("calc_hit_per_aps")]
    public class CalculateHitsPerAllTurnsCommand
    {
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Calculates approximate hit chance of cell under cursor.";
        }

        public string Execute(string[] tokens)
        {
            var position = _mapRenderer.GetCellUnderCursor();

            var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
            // With no weapon in hand the command returns here, before Comp is called on it.
            if(weapon == null)
                return "No Weapon In Hands!";
            var firearm = weapon.Comp<WeaponComponent>();
            float realHitChance;
            float aps;
            // GetAverageHits fills realHitChance and aps through out parameters and returns the
            // hits value, the only one of the three formatted with the invariant culture.
            var hits = FirearmSystem.GetAverageHits(_mapRenderer, _mapGrid,
                _creatures.Player, new BallisticPath(), weapon, position, out realHitChance, out aps)
                .ToString(CultureInfo.InvariantCulture);

            // realHitChance and aps are interpolated with the current culture, so unlike hits they
            // may print with a comma as decimal separator.
            return $"{realHitChance} / {aps} = {hits}";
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
