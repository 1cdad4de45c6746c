/*
 * Console command that teleports the player to the spawn cell of the first elevator that does not
 * go down, matching the down-lift command except for the negated test. After moving the player it
 * refreshes fog and minimap and centers the camera, using the injected map, creature and rendering
 * systems.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "tp_lift_up"
    })]
    public class TeleportToLiftUpCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Teleport player to lift which goes up.";
        }

        public string Execute(string[] tokens)
        {
            InteractElevator interactElevator = null;
            foreach (MapObstacle mapObstacle in _mapObstacles.Obstacles)
            {
                // Any elevator whose IsElevatorGoesDown returns false counts as an up lift.
                // Obstacles without an elevator are skipped, and the loop keeps only the first
                // hit.
                if (mapObstacle.Elevator != null && !mapObstacle.Elevator.IsElevatorGoesDown())
                {
                    interactElevator = mapObstacle.Elevator;
                    break;
                }
            }
            // When no such elevator exists, nothing is moved and the failure string is returned.
            if (interactElevator == null)
            {
                return "fail, no elevator found!";
            }
            CellPosition spawnPosition = interactElevator.GetSpawnPosition();
            // The move comes first, and the fog and minimap refresh and the camera centering run
            // after it, in that order.
            CreatureSystem.UpdatePosition(_mapRenderer, _creatures.Player, spawnPosition, true);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities, false);
            _gameCamera.CenterOnFollowTarget();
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
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly MapController _mapController;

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
