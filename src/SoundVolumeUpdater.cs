/*
 * Keeps a sibling AudioSource's volume equal to its starting volume times the SoundController
 * master volume, recomputing it on enable and whenever the controller raises its effects-volume
 * event.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SoundVolumeUpdater : MonoBehaviour
    {
        private AudioSource _audioSource;
        private float _originalVolume;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // Captured once in Awake, which Unity runs before OnEnable, so each update scales from
            // the authored volume instead of compounding on an already scaled one.
            _originalVolume = _audioSource.volume;
        }

        private void OnEnable()
        {
            SoundController.Instance.OnEffectsVolumeChanged += OnEffectsVolumeChanged;
            UpdateVolume();
        }

        private void OnDisable()
        {
            if (SoundController.Instance != null)
            {
                SoundController.Instance.OnEffectsVolumeChanged -= OnEffectsVolumeChanged;
            }
        }

        private void UpdateVolume()
        {
            _audioSource.volume = _originalVolume * SoundController.Instance.MasterVolume;            
        }

        private void OnEffectsVolumeChanged()
        {
            UpdateVolume();
        }
    }
}
