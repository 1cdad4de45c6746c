/*
 * Starts an obstacle's frame animation once its health reaches zero and keeps it running across
 * save and load. It needs an ObstacleHealth on the same object and reads its destruction stage.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class PlayAnimationOnDestroyed : MapObstacleComponent, IAfterLoad
    {
        [SerializeField] 
        private FrameAnimator _frameAnimator;

        /// <summary>
        /// Saved, so RefreshVisual and OnAfterLoad can resume the animation after loading.
        /// </summary>
        [Save]
        private bool _animate;
        
        [Save]
        private int _prevStage;

        private ObstacleHealth _obstacleHealth;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            // Only recorded here, so later health changes are compared against the stage at
            // initialization.
            _prevStage = _obstacleHealth.GetCurrentDestructionStage();
            RefreshVisual();
        }
        
        public void OnAfterLoad() 
        {
            if (_animate)
            {
                _frameAnimator.Play();
            }
        }

        public override void RefreshVisual()
        {
            if (_animate)
            {
                _frameAnimator.Play();
            }
            else
            {
                _frameAnimator.Stop();
            }
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            int currentStage = _obstacleHealth.GetCurrentDestructionStage();
            // The animation starts on a health change that leaves the initial stage with health at
            // zero or below; it is never stopped from here.
            if (_prevStage != currentStage)
            {
                if (_obstacleHealth.Health <= 0)
                {
                    _frameAnimator.Play();
                    _animate = true;
                }
            }
        }
    }
}
