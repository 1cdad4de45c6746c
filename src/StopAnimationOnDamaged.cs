/*
 * Plays a frame animation until the obstacle's destruction stage differs from the one recorded at
 * Initialize. It then stops the animation, clears the saved `_animate` flag and raises
 * OnAnimateChanged. OnAfterLoad uses the saved flag to keep a loaded, damaged obstacle stopped.
 */
using System;
using UnityEngine;

#pragma warning disable 109
namespace MELLAFEN
{
    public class StopAnimationOnDamaged : MapObstacleComponent, IAfterLoad
    {
        [SerializeField] private FrameAnimator _frameAnimator;

        /// <summary>
        /// Starts as an empty handler, so invoking it with no subscribers does nothing.
        /// </summary>
        public Action OnAnimateChanged = () => { };

        public override bool IsInteractable => false;
        public bool Animate => _animate;

        [Save] private bool _animate = true;

        [Save]
        private int _prevStage;

        private ObstacleHealth _obstacleHealth;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            _prevStage = _obstacleHealth.GetCurrentDestructionStage();
            RefreshVisual();
        }

        public void OnAfterLoad()
        {
            if (!_animate)
                _frameAnimator.Stop();
        }

        public override void RefreshVisual()
        {
            if (_animate)
                _frameAnimator.Play();
            else _frameAnimator.Stop();
        }

        /// <summary>
        /// `_prevStage` is never updated, so every later health change that leaves the stage off
        /// its initial value stops the animator again and raises OnAnimateChanged again.
        /// </summary>
        public override void OnMapObstacleHealthChanged(float delay)
        {
            var stage = _obstacleHealth.GetCurrentDestructionStage();
            if (_prevStage != stage)
            {
                _frameAnimator.Stop();
                _animate = false;
                OnAnimateChanged?.Invoke();
            }
        }
    }
}
