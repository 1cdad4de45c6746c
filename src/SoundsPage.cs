/*
 * Connects the sound section of the settings screen to SoundController volumes and two
 * GameSettings toggles. Sliders show each volume scaled to their own range, and the handlers
 * divide by maxValue before storing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SoundsPage : GameSettingsPage
    {
        [SerializeField]
        private Slider _masterVolumeSlider, _musicVolumeSlider;

        [SerializeField]
        private Toggle _muteSoundOnFocusLostToggle, _magnumTravelDialogsToggle;

        /// <summary>
        /// Listeners are attached once. ResetToDefault depends on them, because changing a slider
        /// value or a toggle state invokes them.
        /// </summary>
        private void Start()
        {
            _masterVolumeSlider.onValueChanged.AddListener(OnEffectsVolumeChanged);
            _musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            _muteSoundOnFocusLostToggle.onValueChanged.AddListener(OnMuteSoundOnFocusLostToggleChanged);
            _magnumTravelDialogsToggle.onValueChanged.AddListener(OnMagnumTravelDialogsChanged);
        }

        public override void Show()
        {
            // When the page is already open, the controls are left untouched.
            if (gameObject.activeSelf)
            {
                return;
            }

            base.Show();

            // The stored volume fraction becomes a slider position: with a 0 to 100 slider, 0.3
            // gives 30, and the handler stores 30 / 100 = 0.3. The handler is also called
            // directly, because assigning an unchanged value does not fire onValueChanged.
            _masterVolumeSlider.value = Mathf.Lerp(_masterVolumeSlider.minValue, _masterVolumeSlider.maxValue, SingletonMonoBehaviour<SoundController>.Instance.MasterVolume);
            OnEffectsVolumeChanged(_masterVolumeSlider.value);

            _musicVolumeSlider.value = Mathf.Lerp(_musicVolumeSlider.minValue, _musicVolumeSlider.maxValue, SingletonMonoBehaviour<SoundController>.Instance.MusicVolume);
            OnMusicVolumeChanged(_musicVolumeSlider.value);

            _muteSoundOnFocusLostToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.MuteSoundOnFocusLost;
            _magnumTravelDialogsToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.MagnumTravelDialogs;
            RefreshNavigationTransitions();
        }

        public override void ResetToDefault()
        {
            // Half of the slider range. It stores 0.5 whatever the maxValue, when minValue is 0.
            _masterVolumeSlider.value = Mathf.Lerp(_masterVolumeSlider.minValue, _masterVolumeSlider.maxValue, 0.5f);
            _musicVolumeSlider.value = Mathf.Lerp(_musicVolumeSlider.minValue, _musicVolumeSlider.maxValue, 0.5f);
            // Both toggles default to on; their listeners write the new values to GameSettings.
            _muteSoundOnFocusLostToggle.isOn = true;
            _magnumTravelDialogsToggle.isOn = true;
        }

        private void OnEffectsVolumeChanged(float arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<SoundController>.Instance.MasterVolume = arg0 / _masterVolumeSlider.maxValue;
        }

        private void OnMusicVolumeChanged(float arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<SoundController>.Instance.MusicVolume = arg0 / _musicVolumeSlider.maxValue;
        }

        private void OnMuteSoundOnFocusLostToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.MuteSoundOnFocusLost = arg0;
        }

        private void OnMagnumTravelDialogsChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.MagnumTravelDialogs = arg0;
        }
    }
}
