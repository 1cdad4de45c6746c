/*
 * Marker component that only makes its map obstacle non-interactable.
 */
namespace MELLAFEN
{
    public class NoCellOccupy : MapObstacleComponent
    {
        public override bool IsInteractable
        {
            get { return false; }
        }
    }
}
