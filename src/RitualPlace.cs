/*
 * Marks an obstacle as a ritual place that never takes interaction and has no further behavior of
 * its own.
 */
namespace MELLAFEN
{
    public class RitualPlace : MapObstacleComponent
    {
        public override bool IsInteractable => false;
    }
}
