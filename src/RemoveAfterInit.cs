/*
 * Marks an obstacle with a component that is never interactable and has no further behavior of its
 * own.
 */
namespace MELLAFEN
{
    public class RemoveAfterInit : MapObstacleComponent
    {
        public override bool IsInteractable => false;
    }
}
