/*
 * Shakes the creature's visual bone toward a neighbouring cell and back. During the first
 * _maxTTime seconds the bone moves out to the fraction _maxT of the cell offset, and it returns to
 * rest over the remainder of Duration. The bone's z stays at the depth captured when the animation
 * starts.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class InjureShakeAnimation : CreatureAnimation
    {
        [SerializeField] private float _maxT = 0.7f;
        [SerializeField] private float _maxTTime = 0.04f; 

        private Timer _timer = new Timer();

        private CellPosition _creaturePos;
        private CellPosition _shakeDestPos;

        private float _tileWidth;
        private float _tileHeight;
        private float _finalZ;
        
        public void SetAnimParams(float duration, float maxT, float hitTime)
        {
            SetDuration(duration);
            _maxT = maxT;
            _maxTTime = hitTime;
        }

        public void Initialize(CellPosition creaturePos, CellPosition shakeDir)
        {
            _creaturePos = creaturePos;
            _shakeDestPos = shakeDir;
            // The tile size is fixed here at 0.28 units per cell, whatever cells are passed in.
            _tileWidth = 0.28f;
            _tileHeight = 0.28f;
        }

        protected override void StartAnimation()
        {
            base.StartAnimation();
            _timer.Start();
            // Captures the starting depth, which is used as the rest z; the rest x and y are zero.
            _finalZ = _visualBone.localPosition.z;
        }

        public override void Process(float deltaTime)
        {
            var c = new Vector3(0, 0, _finalZ);
            var shakeOffset = new Vector3( _tileWidth * (_shakeDestPos.X - _creaturePos.X), 
                _tileHeight * (_shakeDestPos.Y - _creaturePos.Y), _finalZ);
            // For example, a target one cell to the right with _maxT 0.7 gives a peak x of 0.28 ×
            // 0.7 = 0.196.
            shakeOffset = Vector3.Lerp(c, shakeOffset, _maxT);
            var sec = _timer.Time;

            
            if (sec < _maxTTime)
            {
                // lerp c to _shakeOffset
                _visualBone.localPosition = Vector3.Lerp(c, shakeOffset, sec / _maxTTime);
            }
            else
            {
                // lerp _shakeOffset to c
                _visualBone.localPosition = 
                    Vector3.Lerp(shakeOffset, c, (sec - _maxTTime) / (Duration - _maxTTime));
            }
            
            // Vector3.Lerp clamps its parameter, so at this point the bone is already at rest; the
            // explicit reset guarantees it before FinishAnimation.
            if (sec >= Duration)
            {
                _visualBone.localPosition = c;
                FinishAnimation();
            }
        }
    }
}
