/*
 * Console command amputate: finds the player's wound slot for the given slot type and amputates it
 * through AmputationSystem.Amputate with the given damage type and an implant drop chance taken
 * from the player's effects.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("amputate")]
    public class AmputateCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MagnumProgression _magnumProgression;

        public static string Help(string command, bool verbose)
        {
            return "Add amputate to player. Syntax: amputate <dmg_type> <woundslottype>";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            // tokens[0] is the damage type and tokens[1] the slot type string; both are passed on
            // unchanged.
            var damageType = tokens[0];
            var woundSlot = tokens[1];

            var boneSlot = WoundSystem.GetWoundSlotBySlotType(_creatures.Player.CreatureData.WoundSlotMap,woundSlot);
            // The chance comes from SumEffectsValue over the player's WoundEffectImplantDropChance
            // effects, selecting each effect's Value.
            var dropChance = player.CreatureData.EffectsController.SumEffectsValue<WoundEffectImplantDropChance>(w =>
                w.Value);
            // The slot found above is passed without a null check, together with the map, grid,
            // floor items and magnum progression.
            AmputationSystem.Amputate(_magnumProgression,_mapRenderer,_mapGrid,_itemsOnFloor, player, boneSlot, damageType, dropChance);

            return "done!";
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
