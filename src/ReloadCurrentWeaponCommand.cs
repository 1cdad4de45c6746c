/*
 * Console command that refills the player's current weapon to full ammo when it needs a reload,
 * then refreshes the dungeon HUD and the inventory weapon display.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("reload")]
    public class ReloadCurrentWeaponCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Reload current weapon.";
        }

        public string Execute(string[] tokens)
        {
            var weapon = _creatures.Player.CreatureData.Inventory.CurrentWeapon;
            // The null-conditional leaves weaponComp null when no weapon is held, and the weapon
            // != null check below short-circuits before weaponComp is dereferenced.
            var weaponComp = weapon?.Comp<WeaponComponent>();
            if (weapon != null && weaponComp.NeedReload)
            {
                // Sets CurrentAmmo straight to MaxAmmo, so 3 of 30 becomes 30; the UI refresh runs
                // only when a refill happened.
                weaponComp.CurrentAmmo = weaponComp.MaxAmmo;

                UI.Get<DungeonHudScreen>().RefreshAllHud();
                UI.Get<InventoryScreen>().RefreshWeapon();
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
