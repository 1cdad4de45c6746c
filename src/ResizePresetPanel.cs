/*
 * Shows a modal panel that collects a new size and expand direction for the current preset. Awake
 * fills the dropdown with every Direction value in enum order and keeps a parallel list, so a
 * dropdown index maps back to a Direction. Show fills the inputs from the given header's grid,
 * resets the toggle and dropdown, and disables the free camera. The resize button calls
 * PresetManager.ResizeCurrentPreset and hides the panel, and OnDisable clears the header and
 * re-enables the camera.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

namespace MELLAFEN
{
    public class ResizePresetPanel : MonoBehaviour
    {
        [SerializeField] private Text _currentSizeLabel;
        [SerializeField] private Button _resizePresetButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Toggle _relativeResizeToggle;
        [SerializeField] private InputField _widthInputField;
        [SerializeField] private InputField _heightInputField;
        [SerializeField] private Dropdown _expandDirDropdown;
        [SerializeField] private FreeViewCameraMover _freeViewCameraMover;

        private PresetManager _presetManager;
        private List<Direction> _options;
        private PresetHeader _presetHeader;

        /// <summary>
        /// The index is valid because _options and the dropdown options are built together, one per
        /// enum value, in Awake.
        /// </summary>
        public Direction ExpandDirection
        {
            get { return this._options[this._expandDirDropdown.value]; }
        }

        public void Initialize(PresetManager presetManager)
        {
            this._presetManager = presetManager;
        }

        public void Show(PresetHeader presetHeader)
        {
            this._presetHeader = presetHeader;
            this._currentSizeLabel.text = $"Current size: {presetHeader.MapGrid.MaxWidth}x{presetHeader.MapGrid.MaxHeight}";
            this._widthInputField.text = presetHeader.MapGrid.MaxWidth.ToString();
            this._heightInputField.text = presetHeader.MapGrid.MaxHeight.ToString();
            this._relativeResizeToggle.isOn = false;
            this._expandDirDropdown.value = 0;
            this._freeViewCameraMover.enabled = false;
            this.gameObject.SetActive(true);
        }

        private void Awake()
        {
            this._resizePresetButton.onClick.AddListener(this.OnResizePresetButtonClick);
            this._cancelButton.onClick.AddListener(this.OnCancelButtonClick);

            this._expandDirDropdown.ClearOptions();
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            this._options = new List<Direction>();

            foreach (Direction dir in (Direction[])Enum.GetValues(typeof(Direction)))
            {
                options.Add(new Dropdown.OptionData(dir.ToString()));
                this._options.Add(dir);
            }

            this._expandDirDropdown.AddOptions(options);
        }

        private void OnDisable()
        {
            this._presetHeader = null;
            this._freeViewCameraMover.enabled = true;
        }

        /// <summary>
        /// If either field is not an integer, the handler returns and the panel stays open. With
        /// the relative toggle on, the inputs are added to the current size: 20x10 with 5 and -2
        /// gives 25x8.
        /// </summary>
        private void OnResizePresetButtonClick()
        {
            int width;
            int height;
            if (!int.TryParse(this._widthInputField.text, out width) || !int.TryParse(this._heightInputField.text, out height))
            {
                return;
            }

            if (this._relativeResizeToggle.isOn)
            {
                // Relative values
                width = this._presetHeader.MapGrid.MaxWidth + width;
                height = this._presetHeader.MapGrid.MaxHeight + height;
            }

            // The header only supplies the current size; the resize itself acts on the manager's
            // shared grid.
            this._presetManager.ResizeCurrentPreset(width, height, this.ExpandDirection);
            this.gameObject.SetActive(false);
        }

        private void OnCancelButtonClick()
        {
            this.gameObject.SetActive(false);
        }
    }
}
