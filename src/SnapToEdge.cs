namespace MELLAFEN
{
    /// <summary>
    /// Non-interactive marker for obstacles snapped to a cell edge.
    /// </summary>
    public class SnapToEdge : MapObstacleComponent
    {
        public override bool IsInteractable => false;
    }
}
