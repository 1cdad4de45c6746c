/*
 * Saved settings for a trigger cell: whether to show a mark, a radius and a trigger id. The
 * obstacle is taken out of the visibility system, and its sprite renderer is switched on whenever
 * the game editor singleton exists.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class TriggerCell : MapObstacleComponent
    {
        [Save]
        public bool showMark;
        [Save]
        public int radius;
        [Save]
        public string triggerId;
        
        private SpriteRenderer _spriteRenderer;
        
        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            mapObstacle.IgnoreVisibilitySystem = true;
        }

        public override void SetObstacle(MapObstacle mapObstacle)
        {
            base.SetObstacle(mapObstacle);

            if (SingletonMonoBehaviour<GameEditorApplication>.Instance != null)
                _mapObstacle.spRenderer.enabled = true;
        }
    }
}
