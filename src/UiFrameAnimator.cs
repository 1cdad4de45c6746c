/*
 * Plays a sprite sequence on the sibling Image at a fixed frame rate. Play resets to frame 0 and
 * raises OnAnimationStarted, and Update advances frames by accumulated time. At the end, the
 * animation either wraps when looped or calls Stop, which raises OnAnimationEnded only if it was
 * playing. OnEnable restarts playback when auto-play is set, and disabling halts it without the
 * ended event.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class UiFrameAnimator : MonoBehaviour
    {
        public event Action OnAnimationStarted = () => { };
        public event Action OnAnimationEnded = () => { };
        [SerializeField] private float _frameRate = 1.0f;
        [SerializeField] private Sprite[] _sprites;
        [SerializeField] private bool _autoPlay = true;
        [SerializeField] private bool _looped;
        private Image _renderer;
        
        public bool IsPlaying => _isPlaying;
        private bool _isPlaying;
        
        private int _currentFrame;

        /// <summary>
        /// For example, a frame rate of 12 gives about 0.083 s per frame.
        /// </summary>
        private float FrameDuration => 1.0f / _frameRate;
        private float _timeSinceLastFrame;
        
        public Sprite[] Sprites => _sprites;

        private void Awake()
        {
            _renderer = GetComponent<Image>();
        }

        private void OnEnable()
        {
            _isPlaying = false;
            if (_autoPlay)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            _isPlaying = false;
        }

        public void SetSprites(Sprite[] sprites)
        {
            _sprites = sprites;
        }

        public void SetFrameRate(float framerate)
        {
            _frameRate = framerate;
        }

        public void SetLooped(bool val)
        {
            _looped = val;
        }

        public void SetAutoPlay(bool val)
        {
            _autoPlay = val;
        }

        public void Play()
        {
            // The Image is also fetched here, since Play can be called before Awake.
            if (_renderer == null)
            {
                _renderer = GetComponent<Image>();
            }
            
            _isPlaying = true;
            _timeSinceLastFrame = 0f;
            _currentFrame = 0;
            SetFrame(0);
            OnAnimationStarted();
        }

        public void Reverse()
        {
            // Replaces the array with a reversed copy; the current frame index stays as it was.
            _sprites = _sprites.Reverse().ToArray();
        }

        public void Stop()
        {
            if (_isPlaying)
            {
                OnAnimationEnded();
            }

            _isPlaying = false;
        }

        public void SetFrame(int frame)
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Image>();
            }

            // A missing array or an out-of-range frame clears the sprite instead of throwing.
            _renderer.sprite = _sprites == null ||
                               frame < 0 ||
                               frame >= _sprites.Length
                ? null
                : _sprites[frame];
        }


        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }

            _timeSinceLastFrame += Time.deltaTime;

            if (_timeSinceLastFrame >= FrameDuration)
            {
                // Subtracting keeps the leftover time, but at most one frame advances per Update,
                // even after a long delay.
                _timeSinceLastFrame -= FrameDuration;

                _currentFrame++;

                if (_currentFrame == _sprites.Length)
                {
                    if (_looped)
                    {
                        _currentFrame = 0;
                    }
                    else
                    {
                        // A non-looping animation stops on its last frame, which stays displayed.
                        Stop();
                        return;
                    }
                }

                SetFrame(_currentFrame);
            }
        }
    }
}
