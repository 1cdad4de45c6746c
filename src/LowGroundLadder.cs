/*
 * Marks low-ground cells under a ladder obstacle with a special flag on Initialize and resets them
 * to None when the obstacle is destroyed. Only occupied cells of type LowGround are touched, so
 * other cell types keep their flag.
 */
namespace MELLAFEN
{
    public class LowGroundLadder : MapObstacleComponent
    {
        public MapCellSpecialFlag LadderFlag;

        [Inject]
        private readonly MapGrid _mapGrid;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            foreach (var cellPosition in mapObstacle.OccupiedCells)
            {
                var cell = _mapGrid.GetCell(cellPosition);
                if (cell.Type == MapCellType.LowGround)
                {
                    cell.specialFlag = LadderFlag;
                }
            }
        }
        
        public override void OnMapObstacleDestroyed()
        {
            base.OnMapObstacleDestroyed();
            foreach (var cellPosition in _mapObstacle.OccupiedCells)
            {
                var cell = _mapGrid.GetCell(cellPosition);
                if (cell.Type == MapCellType.LowGround)
                {
                    cell.specialFlag = MapCellSpecialFlag.None;
                }
            }
        }
    }
}
