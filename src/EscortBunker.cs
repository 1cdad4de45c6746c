/*
 * Non-interactable obstacle that is hidden whenever a DungeonGameMode instance exists and shown
 * otherwise.
 */
namespace MELLAFEN
{
    public class EscortBunker : MapObstacleComponent
    {
        public override bool IsInteractable => false;

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // Opting out of the visibility system leaves its rendering to these checks alone.
            _mapObstacle.IgnoreVisibilitySystem = true;
            _mapObstacle.SetRendering(SingletonMonoBehaviour<DungeonGameMode>.Instance == null);
            _mapObstacle.Renderer.enabled = SingletonMonoBehaviour<DungeonGameMode>.Instance == null;
        }
    }
}
