/*
 * Plays one music track at a time through a single AudioSource and moves its volume over time with
 * a small state machine driven from Update. The public calls Play, FadeToNextTrack, DoFadeOut and
 * DoFadeIn only set the state, timer and target values. Each frame, Update advances _stateTime and
 * runs the matching Process method, which interpolates _currentVolume or swaps the clip once the
 * timer reaches _stateDuration. Every volume write goes through UpdateVolume, which scales by
 * SoundController's music volume, and the controller's change event reapplies it. Track values map
 * to clips in SoundsStorage, and the three phase tracks are chosen by the stored bramfatura id.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class MusicPlayer : SingletonMonoBehaviour<MusicPlayer>
    {
        /// <summary>
        /// None maps to no clip in GetClip and marks that nothing is playing once DoFadeIn
        /// finishes; the phase values depend on _currentBramfaturaId.
        /// </summary>
        public enum Track
        {
            MainMenu,
            EndGame,
            QPhase1,
            QPhase2,
            QPhase3,
            SpaceMode,
            Intro,
            GameOver,
            None
        }

        public bool IsForcePlay { get; set; }

        [SerializeField] private AudioSource _audioSource;
        /// <summary>
        /// _defaultTrackVolume is the track's target level before the global music setting;
        /// _currentVolume is the level right now, and fades move it between 0 and that default.
        /// </summary>
        private float _defaultTrackVolume;
        private float _currentVolume;

        /// <summary>
        /// Picks which Process method Update runs; Playing holds the volume still.
        /// </summary>
        enum State
        {
            Playing,
            CrossfadeIn,
            CrossfadeOut,
            FadeOut,
            FadeIn,
            FadeVolume
        }

        private State _state = State.Playing;
        /// <summary>
        /// _stateTime counts seconds since the last transition and _stateDuration is the length of
        /// the current phase; a crossfade keeps its second phase length in _fadeOutDuration.
        /// </summary>
        private float _stateTime;
        private float _stateDuration;
        private float _fadeOutDuration;
        private Track _currentTrack = Track.None;
        /// <summary>
        /// _nextTrack and _nextTrackDefaultVolume wait here during the first half of a crossfade
        /// and become current only at the switch.
        /// </summary>
        private Track _nextTrack = Track.None;
        private float _nextTrackDefaultVolume;


        /// <summary>
        /// Switches the clip at once with no fade and forces Playing, which cancels any fade in
        /// progress; phase tracks use whatever bramfatura id was last stored.
        /// </summary>
        public void Play(Track track, float volume)
        {
            _defaultTrackVolume = volume;
            _currentVolume = volume;
            _audioSource.clip = GetClip(track);
            _currentTrack = track;
            UpdateVolume();
            _audioSource.Play();
            _state = State.Playing;
            _stateTime = 0f;
        }

        /// <summary>
        /// Passes the last stored bramfatura id, so a phase track resolves from the same set as
        /// before.
        /// </summary>
        public void FadeToNextTrack(Track nextTrack, float nextTrackDefaultVolume = 1f, float fadeInDuration = 1f, float fadeOutDuration = 1f)
        {
            FadeToNextTrack(nextTrack, this._currentBramfaturaId, nextTrackDefaultVolume, fadeInDuration, fadeOutDuration);
        }

        /// <summary>
        /// Read only by GetClip for the phase tracks; replaced by each crossfade that is not
        /// skipped.
        /// </summary>
        private string _currentBramfaturaId = "common";

        public void FadeToNextTrack(Track nextTrack, string bramfaturaId, float nextTrackDefaultVolume, float fadeInDuration, float fadeOutDuration)
        {
            // Asking for the track that is already current does nothing, so the new id, volume and
            // durations are dropped as well; during a crossfade _currentTrack stays the old track
            // until the switch.
            if (nextTrack == _currentTrack)
            {
                return;
            }

            this._currentBramfaturaId = bramfaturaId;
            _nextTrack = nextTrack;
            // Only arms the crossfade; volume starts changing on the next Update.
            _state = State.CrossfadeIn;
            _stateTime = 0f;
            _stateDuration = fadeInDuration;
            _nextTrackDefaultVolume = nextTrackDefaultVolume;
            _fadeOutDuration = fadeOutDuration;
        }

        /// <summary>
        /// Despite the name, drops the volume to 0 at once, and ProcessFadeOut then raises it back
        /// to _defaultTrackVolume over duration.
        /// </summary>
        public void DoFadeOut(float duration)
        {
            _stateDuration = duration;
            _stateTime = 0f;
            _currentVolume = 0f;
            _state = State.FadeOut;
            UpdateVolume();
        }

        /// <summary>
        /// Starts from _defaultTrackVolume, and ProcessFadeIn then lowers it to 0 and stops
        /// playback.
        /// </summary>
        public void DoFadeIn(float duration)
        {
            _stateDuration = duration;
            _stateTime = 0f;
            _currentVolume = _defaultTrackVolume;
            _state = State.FadeIn;
            UpdateVolume();
        }

        protected override void Awake()
        {
            base.Awake();
            // Replaces the serialized reference with the AudioSource on this GameObject;
            // SoundController.Instance must already exist here for the subscription.
            _audioSource = GetComponent<AudioSource>();
            _currentVolume = _audioSource.volume;
            SingletonMonoBehaviour<SoundController>.Instance.OnMusicVolumeChanged += OnMusicVolumeChanged;
            UpdateVolume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            var soundController = SingletonMonoBehaviour<SoundController>.Instance;
            // The controller may already be gone when both are torn down, and in that case
            // unsubscribing is skipped.
            if (soundController != null)
            {
                soundController.OnMusicVolumeChanged -= OnMusicVolumeChanged;
            }
        }

        private void Update()
        {
            // The timer runs in every state, including Playing; every transition resets it to 0.
            _stateTime += Time.deltaTime;
            switch (_state)
            {
                case State.CrossfadeIn:
                    ProcessCrossfadeIn();
                    break;
                case State.CrossfadeOut:
                    ProcessCrossfadeOut();
                    break;
                case State.FadeOut:
                    ProcessFadeOut();
                    break;
                case State.FadeIn:
                    ProcessFadeIn();
                    break;
                case State.FadeVolume:
                    ProcessFadeVolume();
                    break;
                case State.Playing:
                    break;
            }
        }

        private void ProcessCrossfadeIn()
        {
            // A zero or negative duration reaches this branch on the first Update, so the switch
            // happens at once.
            if (_stateTime >= _stateDuration)
            {
                // At the switch the old track is silent, so the new clip starts at 0 and
                // CrossfadeOut raises it to the new default over _fadeOutDuration.
                _currentVolume = 0;
                _stateTime = 0f;
                _state = State.CrossfadeOut;
                _stateDuration = _fadeOutDuration;
                _defaultTrackVolume = _nextTrackDefaultVolume;
                _audioSource.clip = GetClip(_nextTrack);
                _currentTrack = _nextTrack;
                UpdateVolume();
                _audioSource.Play();
            }
            else
            {
                // Example: with a default of 0.8 and a 2 s fade, at 0.5 s t is 0.25 and the volume
                // is 0.8 × 0.75 = 0.6.
                var t = _stateTime / _stateDuration;
                _currentVolume = _defaultTrackVolume * Mathf.Lerp(1f, 0f, t);
                UpdateVolume();
            }
        }

        private void ProcessCrossfadeOut()
        {
            if (_stateTime >= _stateDuration)
            {
                // Snaps to the exact default, because the last interpolated frame usually falls
                // short of it.
                _currentVolume = _defaultTrackVolume;
                _stateTime = 0f;
                _state = State.Playing;
                UpdateVolume();
            }
            else
            {
                var t = _stateTime / _stateDuration;
                _currentVolume = _defaultTrackVolume * Mathf.Lerp(0f, 1f, t);
                UpdateVolume();
            }
        }

        private void ProcessFadeOut()
        {
            // Runs the same ramp from 0 up to the default as the second half of a crossfade, here
            // started by DoFadeOut.
            if (_stateTime >= _stateDuration)
            {
                _currentVolume = _defaultTrackVolume;
                _stateTime = 0f;
                _state = State.Playing;
                UpdateVolume();
            }
            else
            {
                var t = _stateTime / _stateDuration;
                _currentVolume = _defaultTrackVolume * Mathf.Lerp(0f, 1f, t);
                UpdateVolume();
            }
        }

        private void ProcessFadeIn()
        {
            if (_stateTime >= _stateDuration)
            {
                // Ends with silence and no current track. _defaultTrackVolume stays 0, so a later
                // DoFadeOut ramps to 0 until Play or a crossfade sets a new default.
                _defaultTrackVolume = 0;
                _currentVolume = 0;
                _stateTime = 0f;
                _state = State.Playing;
                _currentTrack = Track.None;
                _audioSource.Stop();
                UpdateVolume();
            }
            else
            {
                var t = _stateTime / _stateDuration;
                _currentVolume = _defaultTrackVolume * Mathf.Lerp(1f, 0f, t);
                UpdateVolume();
            }
        }

        /// <summary>
        /// Scales the default by _nextTrackDefaultVolume over the duration; at the end that product
        /// becomes the new default.
        /// </summary>
        private void ProcessFadeVolume()
        {
            if (_stateTime >= _stateDuration)
            {
                _defaultTrackVolume *= _nextTrackDefaultVolume;
                _currentVolume = _defaultTrackVolume;
                _stateTime = 0f;
                _state = State.Playing;
            }
            else
            {
                var t = _stateTime / _stateDuration;
                _currentVolume = _defaultTrackVolume * Mathf.Lerp(1f, _nextTrackDefaultVolume, t);
                UpdateVolume();
            }
        }

        /// <summary>
        /// Returns null for None; each phase case looks up a set by the stored id, so that id must
        /// be set before the switch.
        /// </summary>
        private AudioClip GetClip(Track track)
        {
            switch (track)
            {
                case Track.EndGame:
                    return SingletonMonoBehaviour<SoundsStorage>.Instance.EndgameMusic;
                case Track.MainMenu:
                    return SingletonMonoBehaviour<SoundsStorage>.Instance.MainMenuOst1;
                case Track.QPhase1:
                    var qmTracks = SingletonMonoBehaviour<SoundsStorage>.Instance.GetQmorphosTracksById(this._currentBramfaturaId);
                    return qmTracks.Phase1;
                case Track.QPhase2:
                    qmTracks = SingletonMonoBehaviour<SoundsStorage>.Instance.GetQmorphosTracksById(this._currentBramfaturaId);
                    return qmTracks.Phase2;
                case Track.QPhase3:
                    qmTracks = SingletonMonoBehaviour<SoundsStorage>.Instance.GetQmorphosTracksById(this._currentBramfaturaId);
                    return qmTracks.Phase3;
                case Track.SpaceMode:
                    return SingletonMonoBehaviour<SoundsStorage>.Instance.SpaceModeMusic;
                case Track.Intro:
                    return SingletonMonoBehaviour<SoundsStorage>.Instance.IntroMusic;
                case Track.GameOver:
                    return SingletonMonoBehaviour<SoundsStorage>.Instance.GameOverMusic;
                default:
                    return null;
            }
        }

        private void UpdateVolume()
        {
            // Example: a _currentVolume of 0.6 with MusicVolume 0.5 gives a source volume of 0.3.
            _audioSource.volume = _currentVolume * SingletonMonoBehaviour<SoundController>.Instance.MusicVolume;
        }

        private void OnMusicVolumeChanged()
        {
            UpdateVolume();
        }
    }
}
