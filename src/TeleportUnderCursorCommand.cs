/*
 * Console command that moves a creature to the map cell under the cursor. With no id token it
 * moves the player and then refreshes fog, minimap and camera; with an id it looks up that
 * creature and only updates its position.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "tp_cursor"
    })]
    public class TeleportUnderCursorCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Teleport a creature with given id to cell under cursor. If id is not specified teleports player. Syntax: tp_cursor <creature_id>";
        }

        public string Execute(string[] tokens)
        {
            // The target cell is read once, before branching, so both paths use the same cursor
            // cell.
            CellPosition cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            // An empty token list or an empty first token both select the player.
            if (tokens.Length == 0 || string.IsNullOrEmpty(tokens[0]))
            {
                CreatureSystem.UpdatePosition(_mapRenderer, _creatures.Player, cellUnderCursor, true);
                MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities, false);
                _gameCamera.CenterOnFollowTarget();
            }
            else
            {
                // int.Parse throws FormatException on a non-numeric id and OverflowException on
                // one outside the int range, so the command stops before moving anything.
                int id = int.Parse(tokens[0]);
                Creature creature = _creatures.GetCreature(id);
                // Unlike the player path, no fog, minimap or camera refresh follows here.
                CreatureSystem.UpdatePosition(_mapRenderer, creature, cellUnderCursor, true);
            }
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

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly MapController _mapController;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly GameCamera _gameCamera;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly Visibilities _visibilities;

        [Inject(false)]
        private readonly FireController _fireController;
        [Inject(false)]
        private readonly MapEntities _mapEntities;
    }
}
