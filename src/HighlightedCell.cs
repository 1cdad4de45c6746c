/*
 * Shows the renderer whenever no DungeonGameMode instance exists; otherwise it shows only when the
 * saved flag set through SetVisible is true.
 */
namespace MELLAFEN
{
    public class HighlightedCell : MapObstacleComponent
    {
        [Save]
        private bool _visible;

        public override bool IsInteractable => false;

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.enabled = (SingletonMonoBehaviour<DungeonGameMode>.Instance == null || _visible);
        }

        public void SetVisible(bool value)
        {
            _visible = value;
            RefreshVisual();
        }
    }
}
