/*
 * Records the obstacle uid a collision hit, plus a pierce-block value.
 */
namespace MELLAFEN
{
    public struct CollisionWithObstacle
    {
        public int ObstacleUid;
        public float PierceBlock;
    }
}
