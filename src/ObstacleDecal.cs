/*
 * On initialization, bakes the obstacle's current sprite through the gibs controller at the
 * renderer's world position.
 */
namespace MELLAFEN
{
    public class ObstacleDecal : RemoveAfterInit
    {
        [Inject(false)]
        private readonly GibsController _gibsController;

        /// <summary>
        /// The decal never takes interaction.
        /// </summary>
        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _gibsController.BakeSprite(mapObstacle.Renderer.sprite, mapObstacle.Renderer.transform.position, true);
        }
    }
}
