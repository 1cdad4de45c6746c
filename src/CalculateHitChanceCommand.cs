/*
 * Console command calc_hit_chance: estimates how many projectiles from the player's current weapon
 * would hit the cell under the cursor and prints that over the number fired per shot.
 */
using System.Collections.Generic;
using System.Globalization;

namespace MELLAFEN
{
    [ConsoleCommand("calc_hit_chance")]
    public class CalculateHitChanceCommand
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

            // A fresh BallisticPath is passed on each call, and the estimate is formatted with the
            // invariant culture, so its decimal separator is a dot.
            var hits = FirearmSystem.ApproximateHits(_mapRenderer, _mapGrid,
                _creatures.Player, new BallisticPath(), weapon, position)
                .ToString(CultureInfo.InvariantCulture);

            // The denominator is the current fire mode's ammo per shot times bullet casts per
            // shot; e.g. 3 rounds and 8 casts give "x/24".
            return $"{hits}/{firearm.CurrentFireMode.AmmoPerShot * firearm.BulletCastsPerShot}";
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
