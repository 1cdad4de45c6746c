/*
 * Level exit marker that enables its collider on refresh; its interaction does nothing and does
 * not call the base.
 */
namespace MELLAFEN
{
    public class LevelExit : MapObstacleComponent
    {
        public int levelExitIndex;
        public override void RefreshVisual()
        {
            _mapObstacle.BoxCollider.enabled = true;
        }

        public override void DoInteraction()
        {
        }
    }
}
