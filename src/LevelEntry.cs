/*
 * Non-interactable level entry marker whose collider is turned off on refresh. The spawn cell is
 * one step further along x, so (3,7) gives (4,7).
 */
namespace MELLAFEN
{
    public class LevelEntry : MapObstacleComponent
    {
        public int levelEntryIndex;

        public override bool IsInteractable
        {
            get { return false; }
        }

        public override void RefreshVisual()
        {
            _mapObstacle.BoxCollider.enabled = false;
        }

        public CellPosition GetSpawnPosition()
        {
            return new CellPosition(_mapObstacle.Position.X + 1, _mapObstacle.Position.Y);
        }
    }
}
