/*
 * Obstacle component that only reports itself as not interactable.
 */
namespace MELLAFEN
{
    public class ImplictedToWall : MapObstacleComponent
    {
        public override bool IsInteractable => false;
    }
}
