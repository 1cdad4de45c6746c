/*
 * Stores master and music volume in PlayerPrefs, applies them to an AudioMixer in decibels, and
 * raises events so music components rescale their sources. Positional sounds come from a pool of
 * SoundSource objects, which report back through SoundSourceFinished and can be stopped by the id
 * PlaySound returns. UI sounds are one-shots on a single source. Optional cooldowns, kept per
 * bank, per clip or globally, drop repeats while an earlier play is still within its window.
 * Losing focus can mute the mixer without changing the saved volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace MELLAFEN
{
    public class SoundController : SingletonMonoBehaviour<SoundController>, ISoundListener
    {
        [SerializeField] private AudioMixer _masterMixer = null!;
        [SerializeField] private AudioMixerGroup _masterMixerGroup = null!;
        [SerializeField] private AudioMixerGroup _soundsMixerGroup = null!;
        [SerializeField] private Pool _soundSourcePool = null!;
        [SerializeField] private AudioSource _uiSource = null!;
        /// <summary>
        /// Injected state container; read here only to find the MapRenderer for TileSize.
        /// </summary>
        [InjectState] private readonly State _state = null!;

        /// <summary>
        /// Sources that have been started and not yet reported finished, searched by
        /// InterruptSound.
        /// </summary>
        private readonly List<SoundSource> _soundSources = new();
        
        /// <summary>
        /// Cooldown end times in Time.time seconds; an expired entry is removed on the next unique
        /// request for that key.
        /// </summary>
        private Dictionary<AudioClip, float> _clipBanUntil = new();
        private Dictionary<SoundBank, float> _bankBanUntil = new();

        private float _masterVolume = 0.5f;
        private float _musicVolume = 0.5f;
        private float _baseUiVolume;

        /// <summary>
        /// Each started pooled sound takes the next value.
        /// </summary>
        private int _nextSoundId = 0;

        public float MasterVolume
        {
            get => _masterVolume;
            set
            {
                // A change within Mathf.Epsilon just stores the raw value, with no clamping,
                // saving or events.
                if (Mathf.Abs(_masterVolume - value) > Mathf.Epsilon)
                {
                    // The 0.0001 floor keeps Log10 finite: it maps to -80 dB, while 0.5 maps to
                    // about -6 dB and 1 maps to 0 dB.
                    _masterVolume = Mathf.Clamp(value, 0.0001f, 1f);
                    SetMasterMixerVolume(_masterVolume);
                    SaveSettings();
                    OnEffectsVolumeChanged();
                }
                else
                {
                    _masterVolume = value;
                }
            }
        }

        public float MusicVolume
        {
            set
            {
                if (Mathf.Abs(_musicVolume - value) > Mathf.Epsilon)
                {
                    _musicVolume = Mathf.Clamp(value, 0.0001f, 1f);
                    _masterMixer.SetFloat("MusicVolume", Mathf.Log10(_musicVolume) * 20f);
                    SaveSettings();
                    // MusicPlayer and MusicVolumeUpdater subscribe to this and multiply their
                    // source volume by the new value.
                    OnMusicVolumeChanged();
                }
                else
                {
                    _musicVolume = value;
                }
            }

            get => _musicVolume;
        }

        protected override void Awake()
        {
            base.Awake();
            // Missing keys fall back to the initial field values of 0.5, and loaded values go to
            // the mixer without clamping.
            LoadSettings();
            _baseUiVolume = _uiSource.volume;
            // Seeds the focus-restore level, so regaining focus before any loss restores the
            // loaded volume.
            _previousMasterVolume = MasterVolume;
        }

        public void LoadSettings()
        {
            _masterVolume = PlayerPrefs.GetFloat("SoundManager.MasterVolume", _masterVolume);
            _musicVolume = PlayerPrefs.GetFloat("SoundManager.MusicVolume", _musicVolume);
            _masterMixer.SetFloat("MasterVolume", Mathf.Log10(_masterVolume) * 20f);
            _masterMixer.SetFloat("MusicVolume", Mathf.Log10(_musicVolume) * 20f);
        }

        private float _lastVoicePlayed = -1f;

        public bool TryPlayVoice()
        {
            // Real time ignores timeScale. Because the field starts at -1, the first call succeeds
            // only after 2 s of real time; after that, calls succeed at most once every 3 s.
            if (Time.realtimeSinceStartup - this._lastVoicePlayed < 3f)
            {
                return false;
            }

            _lastVoicePlayed = Time.realtimeSinceStartup;
            return true;
        }

        /// <summary>
        /// The empty handlers let these be invoked safely with no subscribers.
        /// </summary>
        public event Action OnEffectsVolumeChanged = () => { };
        public event Action OnMusicVolumeChanged = () => { };

        public void PlaySound(Vector3 worldPos, SoundBank soundBank,
            bool forceMono = false,
            bool isUnique = false, float uniquePauseAfter = 0f)
        {
            var ctx = new SoundContext()
            {
                WorldPos = worldPos, ForceMono = forceMono
            };
            PlaySound(ctx, soundBank, isUnique, uniquePauseAfter);
        }

        public void PlayUISound(SoundBank soundBank, bool isUnique = false, float uniquePauseAfter = 0f)
        {
            var ctx = new SoundContext()
            {
                WorldPos = Vector3.zero, ForceMono = true
            };
            PlaySound(ctx, soundBank, isUnique, uniquePauseAfter);
        }

        public int PlaySound(SoundContext context, SoundBank soundBank, 
            bool isUnique = false, float uniquePauseAfter = 0f)
        {
            // The object cast tests the plain reference, unlike Unity's overloaded == below, so a
            // destroyed bank still has its ban checked before the null check rejects it.
            if (isUnique && (object)soundBank != null)
            {
                // last ban
                if (_bankBanUntil.TryGetValue(soundBank, out var previousBan))
                {
                    if (Time.time < previousBan)
                    {
                        return -1;
                    }
                }

                // remove old ban
                _bankBanUntil.Remove(soundBank);
            }

            if (soundBank == null)
            {
                return -1;
            }

            // The pooled object is reparented under this controller with its local transform kept,
            // then moved to the sound's x and y at a fixed z of -10.
            var soundGo = _soundSourcePool.Take();
            var soundSource = soundGo.GetComponent<SoundSource>();
            soundSource.transform.SetParent(transform, false);
            soundSource.transform.position = new Vector3(context.WorldPos.x, context.WorldPos.y, -10);
            soundSource.Play(soundBank, _soundsMixerGroup, context.ForceMono, this);
            if (isUnique)
            {
                // Example: at Time.time 10, a 1.5 s clip with a 0.5 s pause blocks the bank until
                // 12, and calls before then return -1.
                _bankBanUntil[soundBank] = Time.time + soundSource.ClipDuration + uniquePauseAfter;
            }

            _soundSources.Add(soundSource);
            // The id is assigned after Play and is the value InterruptSound matches.
            soundSource.SoundId = _nextSoundId++;
            return soundSource.SoundId;
        }

        public void PlayUiSound(AudioClip clip, float vol, bool isUnique = false, float uniquePauseAfter = 0f)
        {
            if (isUnique)
            {
                // last ban
                if (_clipBanUntil.TryGetValue(clip, out var previousBan))
                {
                    if (Time.time < previousBan)
                    {
                        return;
                    }
                }

                // remove old ban
                _clipBanUntil.Remove(clip);
            }

            // The volume is master times vol and ignores _baseUiVolume. Both PlayUiSound overloads
            // share _clipBanUntil, so a ban from one blocks the same clip in the other.
            _uiSource.volume = _masterVolume * vol;
            _uiSource.PlayOneShot(clip);
            if (isUnique)
            {
                _clipBanUntil[clip] = Time.time + clip.length + uniquePauseAfter;
            }
            
        }

        /// <summary>
        /// waitPrevious behaves like isUnique above, with the UI source's inspector volume as the
        /// base level.
        /// </summary>
        public void PlayUiSound(AudioClip clip, bool waitPrevious = false, float uniquePauseAfter = 0f)
        {
            if (clip == null)
            {
                return;
            }

            if (waitPrevious)
            {
                // last ban
                if (_clipBanUntil.TryGetValue(clip, out var previousBan))
                {
                    if (Time.time < previousBan)
                    {
                        return;
                    }
                }

                // remove old ban
                _clipBanUntil.Remove(clip);
            }

            _uiSource.volume = _masterVolume * _baseUiVolume;
            _uiSource.PlayOneShot(clip);
            if (waitPrevious)
            {
                _clipBanUntil[clip] = Time.time + clip.length + uniquePauseAfter;
            }
        }
        
        private float _uiUniqueClipEndTime  = 0f;
        /// <summary>
        /// One window covers all clips: a clip started here blocks every call until it ends plus
        /// pauseAfter, unlike the per-clip bans.
        /// </summary>
        public void TryPlayUniqueUiSound(AudioClip clip, float pauseAfter = 0f)
        {
            if (clip == null)
            {
                return;
            }

            if (Time.time < _uiUniqueClipEndTime)
            {
                return;
            }

            _uiSource.volume = _masterVolume * _baseUiVolume;
            _uiSource.PlayOneShot(clip);
            _uiUniqueClipEndTime = Time.time + clip.length + pauseAfter;
        }

        public Vector2 TileSize
        {
            // Returns zero when the injected state holds no MapRenderer.
            get
            {
                var mapRenderer = _state.Get<MapRenderer>();
                if (mapRenderer != null)
                {
                    return mapRenderer.WorldTileSize;
                }
                return Vector2.zero;
            }
        }

        /// <summary>
        /// Called by a SoundSource that was given this controller as its listener in PlaySound; its
        /// object goes back to the pool.
        /// </summary>
        public void SoundSourceFinished(SoundSource source)
        {
            _soundSources.Remove(source);
            _soundSourcePool.Put(source.gameObject, true);
        }

        /// <summary>
        /// Linear search; only the first match is interrupted, and an unknown id does nothing.
        /// </summary>
        public void InterruptSound(int soundId)
        {
            foreach (var source in _soundSources)
            {
                if (source.SoundId == soundId)
                {
                    source.Interrupt();
                    return;
                }
            }
        }

        void SaveSettings()
        {
            PlayerPrefs.SetFloat("SoundManager.MasterVolume", _masterVolume);
            PlayerPrefs.SetFloat("SoundManager.MusicVolume", _musicVolume);
            PlayerPrefs.Save();
        }

        private float _previousMasterVolume;

        /// <summary>
        /// When muting on focus loss is off, every event counts as regaining focus, so the mixer is
        /// reset to the current master volume.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            var volume = 0f;
            if (SingletonMonoBehaviour<GameSettings>.Instance.MuteSoundOnFocusLost == false)
            {
                focus = true;
                _previousMasterVolume = MasterVolume;
            }

            if (focus == false)
            {
                _previousMasterVolume = MasterVolume;
            }
            else
            {
                volume = _previousMasterVolume;
            }

            // Losing focus sets 0, which the clamp turns into -80 dB; _masterVolume and the saved
            // setting stay unchanged.
            SetMasterMixerVolume(volume);
            OnEffectsVolumeChanged();
        }

        private void SetMasterMixerVolume(float normalizedVolume)
        {
            normalizedVolume = Mathf.Clamp(normalizedVolume, 0.0001f, 1f);
            _masterMixer.SetFloat("MasterVolume", Mathf.Log10(normalizedVolume) * 20f);
        }
    }
}
