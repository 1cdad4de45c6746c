/*
 * Plays a list of sprites on a SpriteRenderer at a set frame rate, either looping or stopping at
 * the end. Play and PlayOnce reset playback to frame zero and raise OnAnimationStarted. Update
 * advances frames from accumulated delta time, and a non-looping run ends through Stop, which
 * raises OnAnimationEnded only while playing. Other components subscribe to these two events to
 * react to playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class FrameAnimator : MonoBehaviour
    {
        /// <summary>
        /// Both start with empty handlers, so they can be raised without a null check.
        /// </summary>
        public event Action OnAnimationStarted = () => { };
        public event Action OnAnimationEnded = () => { };
        
        [SerializeField]
        private float _frameRate = 1f;

        [SerializeField]
        private bool _autoPlay = true;

        [SerializeField]
        private SpriteRenderer _renderer;

        [SerializeField]
        private List<Sprite> _sprites;

        [SerializeField]
        private bool _looped;

        private bool _isPlaying;
        private int _currentFrame;
        private float _timeSinceLastFrame;

        /// <summary>
        /// At 12 fps a frame lasts about 0.083 s; a frame rate of zero gives infinity, so frames
        /// never advance.
        /// </summary>
        private float FrameDuration => 1 / _frameRate;

        public bool IsPlaying => _isPlaying;

        public SpriteRenderer Renderer => _renderer;

        public IReadOnlyList<Sprite> Sprites => _sprites;

        private void Awake()
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SpriteRenderer>();
            }
        }

        private void OnEnable()
        {
            // Cleared before autoplay, so with _autoPlay set every enable restarts from frame
            // zero.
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
            // Clears and refills the serialized list, so the caller's array is copied rather than
            // kept.
            _sprites.Clear();
            _sprites.AddRange(sprites);
        }

        public void SetSprites(List<Sprite> sprites)
        {
            _sprites.Clear();
            _sprites.AddRange(sprites);
        }

        public void SetFramerate(float framerate)
        {
            _frameRate = framerate;
        }

        public void SetLoop(bool value)
        {
            _looped = value;
        }

        public void Play()
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SpriteRenderer>();
            }
            
            _isPlaying = true;
            _timeSinceLastFrame = 0f;
            _currentFrame = 0;
            SetFrame(0);
            
            OnAnimationStarted();
        }

        public void PlayOnce()
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SpriteRenderer>();
            }
            
            _looped = false;
            _isPlaying = true;
            _timeSinceLastFrame = 0f;
            _currentFrame = 0;
            SetFrame(0);
            
            OnAnimationStarted();
        }
        
        /// <summary>
        /// The local handler removes itself on its first call, so onEnded runs once, including when
        /// the end comes from a manual Stop.
        /// </summary>
        public void PlayOnce(Action onEnded)
        {
            void _OnEnded()
            {
                OnAnimationEnded -= _OnEnded;
                onEnded?.Invoke();
            }

            OnAnimationEnded += _OnEnded;
            PlayOnce();
        }

        /// <summary>
        /// Reverses the list in place; the current index is kept, so playback continues from the
        /// same position in the reversed order.
        /// </summary>
        public void Reverse()
        {
            _sprites.Reverse();
        }

        public void Stop()
        {
            if (_isPlaying)
            {
                // Raised before the flag is cleared, so handlers still see IsPlaying as true.
                OnAnimationEnded();    
            }
            _isPlaying = false;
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
                // Subtracting rather than zeroing carries the remainder forward, though at most
                // one frame advances per Update even after a long frame.
                _timeSinceLastFrame -= FrameDuration;
                _currentFrame++;
                // With 4 sprites, frames 0 to 3 are shown and the next step reaches 4; a
                // non-looping run stops without calling SetFrame, so frame 3 stays on screen.
                if (_currentFrame == _sprites.Count)
                {
                    if (_looped)
                    {
                        _currentFrame = 0;
                    }
                    else
                    {
                        Stop();
                        return;
                    }
                }
                
                SetFrame(_currentFrame);
            }
        }

        private void SetFrame(int frame)
        {
            // An out-of-range index clears the sprite instead of throwing.
            _renderer.sprite = frame >= 0 && frame < _sprites.Count ? _sprites[frame]: null;
        }
    }
}
