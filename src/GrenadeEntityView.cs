/*
 * Animates a thrown grenade as two sprites: a shadow that moves in a straight line along the
 * ground, and a flying part lifted above it by an animation curve. Fly sets up the flight and
 * starts a timer, and Update then moves both parts each frame until the flight time is used up,
 * after which both rest on the end point. The seen flag of the map cell under the shadow decides
 * whether the grenade is drawn. Refresh and SetActivationSprites load sprites, and OnDisable
 * clears them again.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class GrenadeEntityView : BaseEntityView
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private FrameAnimator _frameAnimator;
        [SerializeField] private Transform _explosionSpot;
        [SerializeField] private SpriteRenderer _shadowPart;
        [SerializeField] private FrameAnimator _shadowAnimator;
        [SerializeField] private AnimationCurve _throwCurve;
        [SerializeField] private float _maxEleviation;

        private Timer _flyTimer = new Timer();
        private Vector3 _start;
        private Vector3 _end;
        private float _duration;

        public SpriteRenderer FlyingPartRenderer => _renderer;
        public SpriteRenderer ShadowRenderer => _shadowPart;
        public Vector3 ExplosionSpot => _explosionSpot.transform.position;

        private Sprite[] _activationSprites;

        /// <summary>
        /// Flight time scales with world distance: 1.4 units at 0.5 s per unit with a time scale
        /// multiplier of 1 give 0.7 s, which is handed back through flightDuration.
        /// </summary>
        public void Fly(Vector3 start, Vector3 end, float flyOverCellDuration, out float flightDuration)
        {
            _duration = Vector3.Distance(start, end) * flyOverCellDuration *
                        SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult();
            _start = start;
            _end = end;
            flightDuration = _duration;

            _shadowPart.transform.position = _start;
            _renderer.transform.position = _start;

            _frameAnimator.Play();
            _shadowAnimator.Play();

            // While airborne the flying part draws in front, and the shadow always stays at -3
            // behind it; on landing the flying part drops to -2.
            _renderer.sortingOrder = 2;
            _shadowPart.sortingOrder = -3;
            
            _flyTimer.Start();
        }

        public void SetPosition(Vector3 end)
        {
            _renderer.sortingOrder = -2;
            _shadowPart.sortingOrder = -3;

            _shadowPart.transform.position = end;
            _renderer.transform.position = end;
        }

        /// <summary>
        /// An empty array is stored as null, so PlayActivationAnimation has only one case to skip.
        /// </summary>
        public void SetActivationSprites(Sprite[] sprites)
        {
            if (sprites == null || sprites.Length == 0)
            {
                _activationSprites = null;
                return;
            }

            _activationSprites = sprites;
        }

        /// <summary>
        /// A view that is enabled again shows no sprites until Refresh sets them.
        /// </summary>
        private void OnDisable()
        {
            ShadowRenderer.sprite = null;
            FlyingPartRenderer.sprite = null;
            _activationSprites = null;
        }

        private void Update()
        {
            if (!_flyTimer.Started)
            {
                return;
            }
            
            // The elapsed time is used as is, since the flight duration was already
            // computed with the time scale multiplier.
            float duration = _flyTimer.Time;
            float progress = duration / _duration;
            // Progress runs from 0 to 1 over the flight; at 0.5, with a curve value of 1 and
            // _maxEleviation 0.3, the flying part sits 0.3 units above the shadow at the path's
            // midpoint.
            if (duration <= _duration)
            {
                _shadowPart.transform.position = Vector3.Lerp(_start, _end, progress);
                var realPos = Vector3.Lerp(_start, _end, progress);
                realPos.y += _throwCurve.Evaluate(progress) * _maxEleviation; 
                _renderer.transform.position = realPos;
                UpdateVisibility();
            }
            else
            {
                // Once the flight time is used up, every later frame keeps applying the landed
                // sorting orders and the end position, which is the same state SetPosition sets.
                _renderer.sortingOrder = -2;
                _shadowPart.sortingOrder = -3;

                _shadowPart.transform.position = _end;
                _renderer.transform.position = _end;
            }
        }

        /// <summary>
        /// Both arrays must hold at least one sprite, because the first frame is shown at once
        /// before the animators take over.
        /// </summary>
        public void Refresh(Sprite[] flySprites, Sprite[] shadowSprites)
        {
            _renderer.sprite = flySprites[0];
            _shadowPart.sprite = shadowSprites[0];
            _frameAnimator.SetSprites(flySprites);
            _shadowAnimator.SetSprites(shadowSprites);
        }

        public void PlayThrowAnimation(bool val)
        {
            if (val)
            {
                _frameAnimator.Play();
                _shadowAnimator.Play();
            }
            else
            {
                _frameAnimator.Stop();
                _shadowAnimator.Stop();
            }
        }

        public void PlayActivationAnimation()
        {
            if (_activationSprites == null)
            {
                return;
            }

            _frameAnimator.Stop();
            _frameAnimator.SetSprites(_activationSprites);
            _frameAnimator.SetLoop(true);
            _frameAnimator.Play();
        }

        public void UpdateVisibility()
        {
            // The shadow's position is used because it stays over the ground cell, while the
            // flying part is lifted by the curve.
            _mapRenderer.ConvertWorldPosToCell(_shadowPart.transform.position, out CellPosition pos, out var _);
            var cell = _mapGrid.GetCell(pos, true);
            if (cell == null || !cell.isSeen)
            {
                _shadowPart.enabled = false;
                _renderer.enabled = false;
            }
            else
            {
                _shadowPart.enabled = true;
                _renderer.enabled = true;
            }
        }
    }
}
