/*
 * Plays one randomly chosen clip from a sound bank on the attached AudioSource, set up from the
 * bank's settings, and reports to a listener once playback stops. Awake caches the AudioSource,
 * which Play needs. Interrupt starts a curve-driven fade that Update advances each frame, stopping
 * the source when the volume reaches zero. OnDisable clears the bank, listener and fade flag, so a
 * disabled source stops reporting.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace MELLAFEN
{
    [RequireComponent(typeof(AudioSource))]
    public class SoundSource : MonoBehaviour
    {
        public const int INVALID_SOUND_ID = -1;

        [SerializeField] AnimationCurve _interruptFadeOutCurve;
        AudioSource _audioSource;
        SoundBank _soundBank;
        ISoundListener _listener;
        bool _playFadeOut;
        float _fadeOutTime;

        public float ClipDuration => _audioSource.clip != null ? _audioSource.clip.length : 0;
        public int SoundId { get; set; } = INVALID_SOUND_ID;

        public void Play(SoundBank soundBank, AudioMixerGroup mixerGroup, bool forceMono,ISoundListener listener)
        {
            _soundBank = soundBank;
            var clips = soundBank.Clips;
            if (clips.Length == 0)
            {
                // An empty bank returns before the listener is set, so the previous listener, if
                // any, is left as it was.
                return;
            }

            _listener = listener;
            // Random.Range with ints excludes the upper bound, so three clips give an index from 0
            // to 2.
            _audioSource.clip = clips[clips.Length > 1 ? Random.Range(0, clips.Length) : 0];
            _audioSource.outputAudioMixerGroup = soundBank.CustomMixerGroup != null ? soundBank.CustomMixerGroup : mixerGroup;
            _audioSource.loop = false;
            _audioSource.panStereo = soundBank.StereoPan;
            _audioSource.spatialBlend = forceMono ? 0 : soundBank.SpatialBlend;
            _audioSource.priority = soundBank.Priority;
            _audioSource.volume = soundBank.Volume;
            _audioSource.pitch = soundBank.Pitch;
            var tileSize = _listener.TileSize;
            // Distances are given in cells and scaled by the tile width; a tile width of 0.5 and 4
            // cells give 2 units.
            _audioSource.minDistance = tileSize.x * soundBank.MinDistanceInCells;
            _audioSource.maxDistance = tileSize.x * soundBank.MaxDistanceInCells;
            _audioSource.rolloffMode = soundBank.RolloffMode;
            if (soundBank.RolloffMode == AudioRolloffMode.Custom)
            {
                _audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, soundBank.CustomRollOffCurve);
            }
            _audioSource.Play();
        }

        public void Interrupt()
        {
            _playFadeOut = true;
            _fadeOutTime = 0f;
        }
        
        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void Update()
        {
            if (_playFadeOut)
            {
                var duration = UnityHelper.GetDuration(_interruptFadeOutCurve);
                // The curve is sampled at the fraction of its duration elapsed and scaled by the
                // bank volume.
                var volume = _interruptFadeOutCurve.Evaluate(_fadeOutTime / duration) * _soundBank.Volume;
                _audioSource.volume = volume;
                _fadeOutTime += Time.deltaTime;

                // A curve that never reaches zero leaves the source playing at its last level.
                if (volume <= 0)
                {
                    _audioSource.Stop();
                }
            }

            // The listener is null before Play and after OnDisable, so no notice is sent then.
            if (!_audioSource.isPlaying && _listener != null)
            {
                //clip finished, notify
                _listener.SoundSourceFinished(this);
            }
        }

        private void OnDisable()
        {
            _soundBank = null;
            _listener = null;
            _playFadeOut = false;
        }
    }
}
