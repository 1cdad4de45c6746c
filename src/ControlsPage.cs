/*
 * Binds the controls settings page to GameSettings. Show copies stored values into the toggles,
 * slider and two dropdowns. Each widget's handler, wired in Start, raises the page's
 * settings-changed event and writes its value back. Both dropdowns are rebuilt after every change
 * by their Init methods, which map stored settings to option indices with SetValueWithoutNotify,
 * so showing the stored index does not call the handler again. Controls mode changes also reach
 * InputController, either by re-detecting the controller family or by switching its work mode.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ControlsPage : GameSettingsPage
    {
        /// <summary>
        /// Index order is fixed: 0 automatic, 1 keyboard and mouse, 2 keyboard only, 3 controller.
        /// The controller entry exists only while InputController reports a connected controller.
        /// </summary>
        [SerializeField] private TMP_Dropdown _controlsModeDropdown;
        [SerializeField] private TextMeshProUGUI _controlsModeCurrentLabel;
        /// <summary>
        /// Index order is 0 automatic, 1 Xbox, 2 PlayStation, 3 Nintendo; entries 1 to 3 carry the
        /// matching sprite below as their icon.
        /// </summary>
        [SerializeField] private TMP_Dropdown _keyIconStyleDropdown;
        [SerializeField] private TextMeshProUGUI _keyIconStyleCurrentLabel;
        [SerializeField] private Toggle _shakeCameraToggle;
        [SerializeField] private Toggle _centerCameraOnMoveToggle;
        [SerializeField] private Toggle _lockCameraToggle;
        [SerializeField] private Toggle _lockCursorToggle;
        [SerializeField] private Slider _keyThresholdSlider;

        [SerializeField] private Sprite _xboxKeySprite;
        [SerializeField] private Sprite _playstationKeySprite;
        [SerializeField] private Sprite _nintendoKeySprite;

        /// <summary>
        /// This override needs its own guard because an early return in base.Show would not stop
        /// it; without the guard, showing a visible page again would reload values and rebuild both
        /// dropdowns. Once Start has wired the listeners, assigning a different isOn or value fires
        /// the matching handler, which raises the change event.
        /// </summary>
        public override void Show()
        {
            if (gameObject.activeSelf)
                return;

            base.Show();

            _shakeCameraToggle.isOn = GameSettings.Instance.ShakeCamera;
            _centerCameraOnMoveToggle.isOn = GameSettings.Instance.CenterCameraOnMove;
            _lockCameraToggle.isOn = GameSettings.Instance.LockCamera;
            _lockCursorToggle.isOn = GameSettings.Instance.LockCursor;
            _keyThresholdSlider.value = GameSettings.Instance.KeyThreshold;
            InitControlsModeDropdown();
            InitKeyIconStyleDropdown();
            // Chains the page's Navigable children up and down in hierarchy order.
            RefreshNavigationTransitions();
        }

        /// <summary>
        /// Toggle and slider defaults go through their widgets, so their listeners store the value
        /// and raise the event whenever a value actually changes. The dropdown-backed settings have
        /// no such path. They are written directly, the event is raised by hand, the controller
        /// family is re-detected for the restored automatic mode, and both dropdowns are rebuilt to
        /// show index 0.
        /// </summary>
        public override void ResetToDefault()
        {
            _shakeCameraToggle.isOn = true;
            _centerCameraOnMoveToggle.isOn = true;
            _lockCameraToggle.isOn = false;
            _lockCursorToggle.isOn = false;
            _keyThresholdSlider.value = 0.25f;
            GameSettings.Instance.ControlsMode = InputController.InputMode.KeyboardOnly;
            GameSettings.Instance.AutoDetectControlsMode = true;
            GameSettings.Instance.AutoKeyIconStyleMode = true;
            GameSettings.Instance.KeyIconStyle = InputController.ControllerFamily.Xbox;
            RaiseSettingsChanged();
            InputController.Instance.DetectControllerFamily();

            InitControlsModeDropdown();
            InitKeyIconStyleDropdown();
        }

        /// <summary>
        /// Listeners are attached once per component lifetime. Values assigned to the widgets
        /// before Start has run reach them without calling any handler.
        /// </summary>
        private void Start()
        {
            _controlsModeDropdown.onValueChanged.AddListener(OnControlsModeDropdownChanged);
            _keyIconStyleDropdown.onValueChanged.AddListener(OnKeyIconStyleDropdownChanged);
            _shakeCameraToggle.onValueChanged.AddListener(OnShakeCameraToggleChanged);
            _centerCameraOnMoveToggle.onValueChanged.AddListener(OnCenterCameraOnMoveToggleChanged);
            _lockCameraToggle.onValueChanged.AddListener(OnLockCameraToggleChanged);
            _lockCursorToggle.onValueChanged.AddListener(OnLockCursorToggleChanged);
            _keyThresholdSlider.onValueChanged.AddListener(OnKeyThresholdSliderChanged);
        }
        
        /// <summary>
        /// The option list is rebuilt on each call, so the controller entry appears or disappears
        /// with the current controller count. With automatic detection on, index 0 is shown
        /// whatever ControlsMode holds. Otherwise the mode maps to its index; for example,
        /// KeyboardOnly shows index 2.
        /// </summary>
        private void InitControlsModeDropdown()
        {
            var options = new List<TMP_Dropdown.OptionData>();

            options.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.controls_auto")));
            options.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.controls_keyboard_and_mouse")));
            options.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.controls_keyboard_only")));
            if (InputController.Instance.ConnectedControllersCount > 0)
                options.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.joystick")));

            _controlsModeDropdown.ClearOptions();
            _controlsModeDropdown.AddOptions(options);

            if (GameSettings.Instance.AutoDetectControlsMode)
            {
                _controlsModeDropdown.SetValueWithoutNotify(0);
            }
            else
            {
                switch (GameSettings.Instance.ControlsMode)
                {
                    case InputController.InputMode.KeyboardOnly:
                        _controlsModeDropdown.SetValueWithoutNotify(2);
                        break;
                    case InputController.InputMode.Controller:
                        _controlsModeDropdown.SetValueWithoutNotify(3);
                        break;
                    case InputController.InputMode.KeyboardAndMouse:
                        _controlsModeDropdown.SetValueWithoutNotify(1);
                        break;
                }
            }

            Localization.ActualizeFontAndSize(_controlsModeCurrentLabel);
        }

        /// <summary>
        /// Option 0 turns automatic detection on and leaves ControlsMode as stored, letting
        /// InputController re-detect. Options 1 to 3 turn it off, store the mode and pass it to
        /// ChangeWorkMode. Any other index changes no setting but still raises the event and plays
        /// the click.
        /// </summary>
        private void OnControlsModeDropdownChanged(int arg0)
        {
            RaiseSettingsChanged();
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            switch (arg0)
            {
                case 0:
                    GameSettings.Instance.AutoDetectControlsMode = true;
                    InputController.Instance.DetectControllerFamily();
                    break;
                case 1:
                    GameSettings.Instance.AutoDetectControlsMode = false;
                    GameSettings.Instance.ControlsMode = InputController.InputMode.KeyboardAndMouse;
                    InputController.Instance.ChangeWorkMode(GameSettings.Instance.ControlsMode);
                    break;
                case 2:
                    GameSettings.Instance.AutoDetectControlsMode = false;
                    GameSettings.Instance.ControlsMode = InputController.InputMode.KeyboardOnly;
                    InputController.Instance.ChangeWorkMode(GameSettings.Instance.ControlsMode);
                    break;
                case 3:
                    GameSettings.Instance.AutoDetectControlsMode = false;
                    GameSettings.Instance.ControlsMode = InputController.InputMode.Controller;
                    InputController.Instance.ChangeWorkMode(GameSettings.Instance.ControlsMode);
                    break;
            }

            InitControlsModeDropdown();
        }

        /// <summary>
        /// The four icon style options are built on each call, and the automatic one carries no
        /// sprite. Selection follows the same rule as the controls dropdown; for example,
        /// Playstation with automatic mode off shows index 2.
        /// </summary>
        private void InitKeyIconStyleDropdown()
        {
            var options = new List<TMP_Dropdown.OptionData>()
            {
                new TMP_Dropdown.OptionData(Localization.Get("ui.settings.keyiconstyle_auto")),
                new TMP_Dropdown.OptionData(Localization.Get("ui.settings.keyiconstyle_Xbox"), _xboxKeySprite),
                new TMP_Dropdown.OptionData(Localization.Get("ui.settings.keyiconstyle_PS"), _playstationKeySprite),
                new TMP_Dropdown.OptionData(Localization.Get("ui.settings.keyiconstyle_Nintendo"), _nintendoKeySprite),
            };
            _keyIconStyleDropdown.ClearOptions();
            _keyIconStyleDropdown.AddOptions(options);

            if (GameSettings.Instance.AutoKeyIconStyleMode)
            {
                _keyIconStyleDropdown.SetValueWithoutNotify(0);
            }
            else
            {
                switch (GameSettings.Instance.KeyIconStyle)
                {
                    case InputController.ControllerFamily.Xbox:
                        _keyIconStyleDropdown.SetValueWithoutNotify(1);
                        break;
                    case InputController.ControllerFamily.Playstation:
                        _keyIconStyleDropdown.SetValueWithoutNotify(2);
                        break;
                    case InputController.ControllerFamily.Nintendo:
                        _keyIconStyleDropdown.SetValueWithoutNotify(3);
                        break;
                }
            }

            // The caption text sits at x 16 when the selected option's sprite fills the caption
            // image, and at 5 when there is none, as for the automatic option.
            var p = _keyIconStyleDropdown.captionText.rectTransform.anchoredPosition;
            p.x = _keyIconStyleDropdown.captionImage.sprite == null ? 5 : 16;
            _keyIconStyleDropdown.captionText.rectTransform.anchoredPosition = p;
            
            Localization.ActualizeFontAndSize(_keyIconStyleCurrentLabel);
        }
        
        /// <summary>
        /// Option 0 only switches automatic icon style on and keeps the stored KeyIconStyle.
        /// Options 1 to 3 switch it off and store Xbox, Playstation or Nintendo. InputController is
        /// not called here, unlike in the controls mode handler.
        /// </summary>
        private void OnKeyIconStyleDropdownChanged(int arg0)
        {
            RaiseSettingsChanged();
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            switch (arg0)
            {
                case 0:
                    GameSettings.Instance.AutoKeyIconStyleMode = true;
                    break;
                case 1:
                    GameSettings.Instance.AutoKeyIconStyleMode = false;
                    GameSettings.Instance.KeyIconStyle = InputController.ControllerFamily.Xbox;
                    break;
                case 2:
                    GameSettings.Instance.AutoKeyIconStyleMode = false;
                    GameSettings.Instance.KeyIconStyle = InputController.ControllerFamily.Playstation;
                    break;
                case 3:
                    GameSettings.Instance.AutoKeyIconStyleMode = false;
                    GameSettings.Instance.KeyIconStyle = InputController.ControllerFamily.Nintendo;
                    break;
            }

            InitKeyIconStyleDropdown();
        }

        /// <summary>
        /// The four toggle handlers and the slider handler follow one pattern: raise the change
        /// event, then store the new value under the matching GameSettings property.
        /// </summary>
        private void OnShakeCameraToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.ShakeCamera = arg0;
        }
        
        private void OnCenterCameraOnMoveToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.CenterCameraOnMove = arg0;
        }

        private void OnLockCameraToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.LockCamera = arg0;
        }
        
        private void OnLockCursorToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.LockCursor = arg0;
        }

        private void OnKeyThresholdSliderChanged(float arg0)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.KeyThreshold = arg0;
        }
    }
}
