/*
 * Console command that mutates the monster standing on the cell under the mouse cursor. It passes
 * Data.Global.MutateMobClassId as the class, the monster's own MutateBodyTypeId as the body type
 * and CreatureAlliance.BramfaturaFerals as the alliance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("mutatemonster")]
    public class MutateCreatureCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MapController _mapController;
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly GameCamera _gameCamera;

        public static string Help(string command, bool verbose)
        {
            return "Mutate creature under cursor.";
        }

        public string Execute(string[] tokens)
        {
            var cellPos = _mapRenderer.GetCellUnderCursor();
            // Only the cell's X and Y are used to pick the monster, and the body type is read from
            // that monster's own data, so each mutated creature keeps its own mutate body type;
            // arguments are ignored.
            var monster = _creatures.GetMonster(cellPos.X, cellPos.Y);

            monster.Mutate(Data.Global.MutateMobClassId, monster.CreatureData.MutateBodyTypeId, CreatureAlliance.BramfaturaFerals);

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
