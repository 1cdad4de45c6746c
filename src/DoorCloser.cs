/*
 * Counts turns after an auto-closing door opens, acting as a contender in the turn order. When the
 * count reaches zero, it closes the door if MapObstacleSystem finds the spot valid; otherwise it
 * plays the fail animation and restarts the count. A killed closer just leaves the turn order.
 */
namespace MELLAFEN
{
    public class DoorCloser : Turnable
    {
        /// <summary>
        /// Only position and counters are saved; the services come back through Initialize after
        /// load.
        /// </summary>
        [Save] private CellPosition _pos;
        [Save] private int _turnToWait;
        [Save] private int _duration;
        
        private MapObstacles _mapObstacles;
        private MapEntities _mapEntities;
        private Creatures _creatures;
        private ItemsOnFloor _itemsOnFloor;
        private TurnController _turnController;
        private bool _killed;
        /// <summary>
        /// Leaves the services unset, so the five-argument Initialize must run before
        /// ProcessActionPoint.
        /// </summary>
        public DoorCloser()
        {
            
        }
        public DoorCloser(MapObstacles mapObstacles, MapEntities mapEntities, Creatures creatures, ItemsOnFloor itemsOnFloor, TurnController turn, CellPosition pos, int turnsToWait)
        {
            _mapObstacles = mapObstacles;
            _mapEntities = mapEntities;
            _creatures = creatures;
            _itemsOnFloor = itemsOnFloor;
            _pos = pos;
            _turnToWait = turnsToWait;
            _duration = turnsToWait;
            Initialize(turn);
        }

        public void Initialize(MapObstacles mapObstacles, MapEntities mapEntities, Creatures creatures, ItemsOnFloor itemsOnFloor, TurnController turn)
        {
            _mapObstacles = mapObstacles;
            _mapEntities = mapEntities;
            _creatures = creatures;
            _itemsOnFloor = itemsOnFloor;
            Initialize(turn);
        }

        public void Initialize(TurnController turnController)
        {
            _turnController = turnController;
        }

        /// <summary>
        /// Removal is deferred: the flag is checked on the next ProcessActionPoint.
        /// </summary>
        public void Kill()
        {
            _killed = true;
        }

        /// <summary>
        /// Example: with a duration of 5, the door closes on the fifth call, because the count is
        /// decremented before the check.
        /// </summary>
        public override void ProcessActionPoint()
        {
            if (_killed)
            {
                _turnController.RemoveContender(this);
                IsProcessing = false;
                return;
            }
            
            _turnToWait--;
            if (_turnToWait == 0)
            {
                var door = _mapObstacles.Get<Door>(_pos.X, _pos.Y);
                // If the door is gone or no longer open, the closer simply retires.
                if (door != null && door.Door.State == Door.DoorState.Opened)
                {
                    if (MapObstacleSystem.IsValidDoorPositionToInteract(_creatures, _itemsOnFloor, _mapEntities, _mapObstacles, door))
                    {
                        _turnController.RemoveContender(this);
                        door.Door.CloseDoor();
                    }
                    else
                    {
                        door.Door.PlayFailOpen();
                        _turnToWait = _duration;
                    }
                }
                else
                {
                    _turnController.RemoveContender(this);
                }
            }
            IsProcessing = false;
        }
    }
}
