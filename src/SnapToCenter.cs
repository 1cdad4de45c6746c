namespace MELLAFEN
{
    /// <summary>
    /// Non-interactive marker for obstacles snapped to the cell center.
    /// </summary>
    public class SnapToCenter : MapObstacleComponent
    {
        public override bool IsInteractable => false;
    }
}
