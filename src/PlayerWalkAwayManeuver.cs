/*
 * Lets a monster allied with the player step out of the player's way. AllowUse offers the maneuver
 * with weight 1 only when the owner can move, is the player's ally, stands next to the player, and
 * FollowTarget.GetCellToWalkAway returns a cell other than the owner's own. ProcessActionPoint
 * computes that cell again, then either deals with a door on it or steps onto it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class PlayerWalkAwayManeuver : AIManeuver
    {
        [Inject] private TurnDebugLogger _turnLogger;
        [Inject] private Creatures _creatures;
        [Inject] private MapGrid _mapGrid;
        [Inject] private MapEntities _mapEntities;
        [Inject] private TurnController _turnController;
        [Inject] private MapObstacles _mapObstacles;
        private AiBehaviour _aiBehaviour;
        private Monster _owner;

        public override string Name
        {
            get { return "Player Walk Away"; }
        }

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override bool AllowUse(out float weight)
        {
            if (!_owner.CanMove())
            {
                weight = 0f;
                return false;
            }


            if (!_creatures.Player.IsAlly(_owner))
            {
                weight = 0f;
                return false;
            }

            CellPosition cellPosition = _owner.CreatureData.Position;
            CellPosition cellPosition2 = _creatures.Player.CreatureData.Position;
            if (!cellPosition.IsAdjacent(cellPosition2))
            {
                weight = 0f;
                return false;
            }

            CellPosition cellToWalkAway = FollowTarget.GetCellToWalkAway(_mapGrid, _creatures, _mapEntities, _aiBehaviour, _creatures.Player);
            // GetCellToWalkAway returning the owner's own cell is how it signals that no cell was
            // found.
            if (cellToWalkAway.Equals(cellPosition))
            {
                weight = 0f;
                return false;
            }

            weight = 1f;
            return true;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);

            // The cell is computed again here rather than kept from AllowUse. A result equal to
            // the owner's cell again means there is nowhere to go.
            CellPosition cellToWalkAway = FollowTarget.GetCellToWalkAway(_mapGrid, _creatures, _mapEntities, _aiBehaviour, _creatures.Player);
            CellPosition cellPosition = _owner.CreatureData.Position;
            if (cellToWalkAway.Equals(cellPosition))
            {
                _turnLogger.LogManeuver(_owner, "Couldn't find walk away cell");
                return;
            }

            MapCell cell = _mapGrid.GetCell(cellToWalkAway, true);
            // A door on the chosen cell takes the action instead of a step. A closed door is
            // opened, a blocked one is only logged, and a shattered one is hit in melee.
            // IsProcessing is cleared only in the branch that actually moves.
            if (cell.specialFlag == MapCellSpecialFlag.ClosedDoor)
            {
                PlayerInteractionSystem.OpenDoorAsAI(_mapGrid, _creatures, _mapObstacles, _turnController, cell.X, cell.Y);
                _turnLogger.LogManeuver(_owner, "Open door to walk away");
            }
            else if (cell.specialFlag == MapCellSpecialFlag.BlockedDoor)
            {
                _turnLogger.LogManeuver(_owner, "door is blocked not walking away");
            }
            else if (cell.specialFlag == MapCellSpecialFlag.ShatteredDoor)
            {
                MapObstacle obstacle = _mapObstacles.Get<Door>(cell.X, cell.Y);
                _owner.MeleeAttackDoor(obstacle.Door, false);
                _turnLogger.Log(_owner, "Breaking door to walk away");
            }
            else
            {
                _owner.Move(cellToWalkAway.X, cellToWalkAway.Y, !cell.isSeen && !cell.isSeen, false);
                _turnLogger.LogManeuver(_owner, "walking away");
                IsProcessing = false;
            }
        }
    }
}
