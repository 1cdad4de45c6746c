/*
 * Pushes the creature's root-motion bone in a straight line to a destination cell after a wait.
 * Initialize sets the cell and the delay, and StartAnimation records the start position and starts
 * the timer. Process interpolates over Duration and finishes on arrival.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class ThrowBackAnimation : CreatureAnimation
    {
        [Inject(false, AllowNull = true)] private readonly MapRenderer _mapRenderer;

        private CellPosition _destPos;
        private float _delayBeforeThrow;
        private Vector3 _startPosition;
        private Timer _delayTimer = new Timer();

        public void Initialize(CellPosition destPos, float delayBeforeThrow)
        {
            _destPos = destPos;
            _delayBeforeThrow = delayBeforeThrow;
        }

        protected override void StartAnimation()
        {
            base.StartAnimation();
            _delayTimer.Start();
            _startPosition = _rootMotionBone.position;
        }

        public override void Process(float deltaTime)
        {
            // Nothing moves until the delay has passed. After that, sec is measured from the end
            // of the delay, so the movement starts at zero.
            if (_delayTimer.Time < _delayBeforeThrow)
                return;
            var destPos = _mapRenderer.GetCreatureWorldPos(_destPos);
            var sec = _delayTimer.Time - _delayBeforeThrow;

            if (sec >= Duration)
            {
                _rootMotionBone.position = destPos;
                FinishAnimation();
                return;
            }
            
            _rootMotionBone.position = Vector3.Lerp(_startPosition, destPos, sec / Duration);
        }
    }
}
