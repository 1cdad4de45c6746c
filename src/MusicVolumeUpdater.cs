/*
 * Keeps one AudioSource's volume at its inspector level scaled by SoundController's music volume,
 * and offers DOTween fades on it. Awake reads the source and its base volume. OnEnable subscribes
 * to the controller's change event and reapplies the scale, and OnDisable unsubscribes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;

namespace MELLAFEN
{
    public class MusicVolumeUpdater : MonoBehaviour
    {
        private AudioSource _audioSource;
        private float _originalVolume;

        public void Play()
        {
            UpdateVolume();
            _audioSource.Play();
        }

        public void Play(AudioClip clip)
        {
            _audioSource.clip = clip;
            UpdateVolume();
            _audioSource.Play();
        }

        /// <summary>
        /// The end value is capped by the music setting rather than scaled by it: 0.8 with
        /// MusicVolume 0.5 fades to 0.5.
        /// </summary>
        public void DoFade(float endVal, float duration)
        {
            _audioSource.DOFade(Mathf.Min(endVal, SingletonMonoBehaviour<SoundController>.Instance.MusicVolume), duration);
        }

        /// <summary>
        /// Despite the name, this raises the volume from 0 to the scaled level; for example, a base
        /// of 0.6 with music at 0.5 fades from 0 to 0.3.
        /// </summary>
        public void DoFadeOut(float duration)
        {
            UpdateVolume();
            var volume = _audioSource.volume;
            _audioSource.volume = 0f;
            _audioSource.DOFade(volume, duration);
        }

        public void DoFadeIn(float duration)
        {
            // Fades to silence but leaves the source playing.
            _audioSource.DOFade(0f, duration);
        }

        public void Stop()
        {
            _audioSource.Stop();
        }

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _originalVolume = _audioSource.volume;
        }

        private void OnEnable()
        {
            SingletonMonoBehaviour<SoundController>.Instance.OnMusicVolumeChanged += OnMusicVolumeChanged;
            UpdateVolume();
        }
        
        private void OnDisable()
        {
            // The controller may already be destroyed at teardown, and in that case unsubscribing
            // is skipped.
            if (SingletonMonoBehaviour<SoundController>.Instance != null)
            {
                SingletonMonoBehaviour<SoundController>.Instance.OnMusicVolumeChanged -= OnMusicVolumeChanged;
            }
        }

        private void UpdateVolume()
        {
            _audioSource.volume = _originalVolume * SingletonMonoBehaviour<SoundController>.Instance.MusicVolume;
        }

        private void OnMusicVolumeChanged()
        {
            UpdateVolume();
        }
    }
}
