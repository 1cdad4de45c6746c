/*
 * Binds the Graphics settings page's controls to GameSettings. Listeners attached in Start each
 * call RaiseSettingsChanged and write one value. Show loads the controls from the settings, greys
 * out the shadows toggle while a DungeonGameMode instance exists, and rebuilds the screen mode and
 * resolution dropdowns. ResetToDefault sets fixed values through the controls, writes the screen
 * mode directly and rebuilds its dropdown, leaving resolution unchanged. Both dropdowns map
 * indexes to values by position: a fixed three-entry table for screen modes, and the order of
 * Screen.resolutions for resolutions.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GraphicsPage : GameSettingsPage
    {
        [SerializeField] private Slider _brightnessVolumeSlider;
        [SerializeField] private TextMeshProUGUI _brightnessVolumeText;
        [SerializeField] private Toggle _hdrToggle;
        [SerializeField] private Toggle _chromAberToggle;
        [SerializeField] private Toggle _vsyncToggle;
        [SerializeField] private Toggle _shadowsToggle;
        [SerializeField] private Toggle _showDecalsToggle;
        [SerializeField] private TMP_Dropdown _resolutionDropdown;
        [SerializeField] private TMP_Dropdown _screenModeDropdown;
        /// <summary>
        /// Dimmed together with the shadows toggle when shadows cannot be changed.
        /// </summary>
        [SerializeField] private CanvasGroup _shadowsCanvasGroup;

        /// <summary>
        /// True when DungeonGameMode.Instance is null at Show time, and recomputed on every Show.
        /// </summary>
        private bool _allowChangeShadows;

        private void Start()
        {
            _brightnessVolumeSlider.onValueChanged.AddListener(OnBrightnessVolumeSliderChanged);
            _hdrToggle.onValueChanged.AddListener(OnHDRToggleChanged);
            _chromAberToggle.onValueChanged.AddListener(OnChromaticAberrationToggleChanged);
            _vsyncToggle.onValueChanged.AddListener(OnVsyncToggleChanged);
            _shadowsToggle.onValueChanged.AddListener(OnShadowsToggleChanged);
            _showDecalsToggle.onValueChanged.AddListener(OnShowDecalsToggleChanged);
            _screenModeDropdown.onValueChanged.AddListener(OnScreenModeDropdownChanged);
            _resolutionDropdown.onValueChanged.AddListener(OnResolutionDropdownChanged);
        }

        public override void Show()
        {
            // An active page is not reloaded, so values set since it was shown stay as they are.
            if (gameObject.activeSelf)
            {
                return;
            }

            base.Show();

            // Shadows can be changed only when DungeonGameMode.Instance is null; otherwise the
            // toggle still shows the stored value but is disabled and drawn at half opacity.
            _allowChangeShadows = DungeonGameMode.Instance == null;
            // Brightness is stored from 0 to 1 and mapped into the slider range; with a 0 to 100
            // slider, 0.3 shows as 30, and the listener stores 30 / 100 = 0.3 back.
            _brightnessVolumeSlider.value = Mathf.Lerp(_brightnessVolumeSlider.minValue, _brightnessVolumeSlider.maxValue, GameSettings.Instance.Brightness);
            _hdrToggle.isOn = GameSettings.Instance.HDR;
            _chromAberToggle.isOn = GameSettings.Instance.ChromaticAberration;
            _vsyncToggle.isOn = GameSettings.Instance.Vsync;
            _shadowsToggle.isOn = GameSettings.Instance.Shadows;
            _showDecalsToggle.isOn = GameSettings.Instance.ShowDecals;

            if (_allowChangeShadows)
            {
                _shadowsToggle.interactable = true;
                _shadowsCanvasGroup.alpha = 1;
            }
            else
            {
                _shadowsToggle.interactable = false;
                _shadowsCanvasGroup.alpha = 0.5f;
            }

            // Passing true selects the entry from the stored screen mode instead of keeping the
            // dropdown's current index.
            InitScreenModeDropdown(true);
            InitResolutionsDropdown();
            RefreshNavigationTransitions();
        }

        public override void ResetToDefault()
        {
            // The default brightness 0.5 is mapped through the slider range, as in Show.
            _brightnessVolumeSlider.value = Mathf.Lerp(_brightnessVolumeSlider.minValue, _brightnessVolumeSlider.maxValue, 0.5f);
            // Each assignment fires its toggle listener when the value changes, which writes the
            // default into GameSettings; resolution is not reset.
            _hdrToggle.isOn = true;
            _chromAberToggle.isOn = true;
            _vsyncToggle.isOn = false;
            _shadowsToggle.isOn = true;
            _showDecalsToggle.isOn = true;
            GameSettings.Instance.ScreenMode = FullScreenMode.FullScreenWindow;//Item2 in the dropdown
            // Rebuilt with its value set without notifying, so OnScreenModeDropdownChanged does
            // not run for the reset.
            InitScreenModeDropdown(true);
        }

        private void OnScreenModeDropdownChanged(int arg0)
        {
            RaiseSettingsChanged();
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            // Indexes follow the option order built in InitScreenModeDropdown; any other index
            // leaves ScreenMode unchanged.
            switch (arg0)
            {
                case 0:
                    GameSettings.Instance.ScreenMode = FullScreenMode.ExclusiveFullScreen;
                    break;
                case 1:
                    GameSettings.Instance.ScreenMode = FullScreenMode.Windowed;
                    break;
                case 2:
                    GameSettings.Instance.ScreenMode = FullScreenMode.FullScreenWindow;
                    break;
            }
        }

        private void OnResolutionDropdownChanged(int arg0)
        {
            RaiseSettingsChanged();
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            // The index goes straight into Screen.resolutions, which matches the list because
            // InitResolutionsDropdown builds it from that array in the same order.
            GameSettings.Instance.Resolution = Screen.resolutions[arg0];
        }

        private void OnBrightnessVolumeSliderChanged(float arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.Brightness = arg0 / _brightnessVolumeSlider.maxValue;
        }

        private void OnHDRToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.HDR = arg0;
        }

        private void OnChromaticAberrationToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.ChromaticAberration = arg0;
        }

        private void OnVsyncToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.Vsync = arg0;
        }

        private void OnShadowsToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.Shadows = arg0;
        }

        private void OnShowDecalsToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.ShowDecals = arg0;
        }

        private void InitScreenModeDropdown(bool setInitialValue = false)
        {
            // With setInitialValue false, the current index is kept across the rebuild, so only
            // the option labels change.
            int dropdownValue = _screenModeDropdown.value;

            if (setInitialValue)
            {
                // A stored mode outside these three cases leaves the dropdown on its current
                // index.
                switch (GameSettings.Instance.ScreenMode)
                {
                    case FullScreenMode.ExclusiveFullScreen:
                        dropdownValue = 0;
                        break;
                    case FullScreenMode.Windowed:
                        dropdownValue = 1;
                        break;
                    case FullScreenMode.FullScreenWindow:
                        dropdownValue = 2;
                        break;
                }
            }
            
            _screenModeDropdown.ClearOptions();
            // This option order is the index table that OnScreenModeDropdownChanged reads back: 0
            // exclusive full screen, 1 windowed, 2 borderless window.
            var list = new System.Collections.Generic.List<TMP_Dropdown.OptionData>(3);
            list.Add(new TMP_Dropdown.OptionData(FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.settings.fullscreen"))));
            list.Add(new TMP_Dropdown.OptionData(FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.settings.window"))));
            list.Add(new TMP_Dropdown.OptionData(FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.settings.borderlesswindow"))));
            _screenModeDropdown.AddOptions(list);
            _screenModeDropdown.SetValueWithoutNotify(dropdownValue);
        }

        private void InitResolutionsDropdown()
        {
            var resolutions = Screen.resolutions;
            var list = new System.Collections.Generic.List<TMP_Dropdown.OptionData>(resolutions.Length);
            int packIndex = 0;
            foreach (var resolution in resolutions)
            {
                // Records the list position of the stored resolution; if none matches, packIndex
                // stays 0 and the first entry is selected.
                if (resolution.Equals(GameSettings.Instance.Resolution))
                {
                    packIndex = list.Count;
                }

                // The refresh rate is rounded to three decimals; for example, a 1920 by 1080 mode
                // at 59.94005994 Hz shows as 1920 x 1080 : 59.94Hz.
                list.Add(new TMP_Dropdown.OptionData(string.Format("{0} x {1} : {2}Hz", resolution.width, resolution.height, Math.Round(resolution.refreshRateRatio.value, 3))));
            }
            
            _resolutionDropdown.ClearOptions();
            _resolutionDropdown.AddOptions(list);
            // Set without notifying, so opening the page does not write the resolution or raise a
            // change.
            _resolutionDropdown.SetValueWithoutNotify(packIndex);
        }
    }
}
