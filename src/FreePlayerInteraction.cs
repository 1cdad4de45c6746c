/*
 * Obstacle component that adds no members of its own to its base.
 */
namespace MELLAFEN
{
    public class FreePlayerInteraction : MapObstacleComponent
    {
    }
}
