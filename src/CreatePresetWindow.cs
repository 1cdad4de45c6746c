/*
 * A modal window that creates a new map preset from a chosen type, a size and a folder, then
 * switches the editor to the preset editing screen. Show fills the folder field and rebuilds the
 * folder dropdown from the loaded presets before the window is activated. Picking a type writes
 * that type's default width, height and fill setting into the inputs. Picking a folder in the
 * dropdown copies its name into the folder field. The create button reads all the inputs and
 * passes them to the injected PresetManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CreatePresetWindow : MonoBehaviour
    {
        /// <summary>
        /// These four indexes must match the order of the entries in _presetTypeDropdown, because
        /// both type handlers compare the dropdown's value against them.
        /// </summary>
        private const int ROOM_TYPE = 0;
        private const int LOCATION_TYPE = 1;
        private const int VERTCORRIDOR_TYPE = 2;
        private const int HORIZCORRIDOR_TYPE = 3;
        
        [SerializeField] private Dropdown _presetTypeDropdown;
        [SerializeField] private Button _createPresetButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private InputField _widthInputField;
        [SerializeField] private InputField _heightInputField;
        [SerializeField] private InputField _folderInputField;
        [SerializeField] private Dropdown _foldersDropdown;
        [SerializeField] private Toggle _fillSpaceToggle;

        /// <summary>
        /// Set by the injection system, not in this class; every create call goes through it.
        /// </summary>
        [Inject] private readonly PresetManager _presetManager;

        /// <summary>
        /// Only the folder list is rebuilt here, so the type, size and fill inputs keep whatever
        /// values they had when the window was last closed.
        /// </summary>
        public void Show(string currentFolder)
        {
            _folderInputField.text = currentFolder;
            InitFoldersDropdown();
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            _createPresetButton.onClick.AddListener(OnCreatePresetButtonClick);
            _cancelButton.onClick.AddListener(OnCancelButtonClick);
            _presetTypeDropdown.onValueChanged.AddListener(OnPresetTypeChanged);
            _foldersDropdown.onValueChanged.AddListener(OnFoldersDropdownValueChanged);
        }

        /// <summary>
        /// Runs only when the dropdown's value changes, so the defaults do not appear until the
        /// user picks a type. Any index outside 0 to 3 leaves the inputs untouched. For example,
        /// picking index 1 gives a width of "80", a height of "50" and fill space off.
        /// </summary>
        private void OnPresetTypeChanged(int arg0)
        {
            switch (arg0)
            {
                case ROOM_TYPE:

                    _widthInputField.text = "8";
                    _heightInputField.text = "6";
                    _fillSpaceToggle.isOn = true;
                    break;
                case LOCATION_TYPE:

                    _widthInputField.text = 80.ToString();
                    _heightInputField.text = 50.ToString();
                    _fillSpaceToggle.isOn = false;
                    break;
                case VERTCORRIDOR_TYPE:

                    _widthInputField.text = "4";
                    _heightInputField.text = "13";
                    _fillSpaceToggle.isOn = true;
                    break;
                case HORIZCORRIDOR_TYPE:

                    _widthInputField.text = "12";
                    _heightInputField.text = "5";
                    _fillSpaceToggle.isOn = true;
                    break;
            }
        }
        
        /// <summary>
        /// Width and height are parsed at click time. Empty or non-numeric text makes
        /// Convert.ToInt32 throw a FormatException, which stops the method before any preset is
        /// created and before the window hides.
        /// </summary>
        private void OnCreatePresetButtonClick()
        {
            var presetTypeIndex = _presetTypeDropdown.value;
            var width = Convert.ToInt32(_widthInputField.text);
            var height = Convert.ToInt32(_heightInputField.text);

            switch (presetTypeIndex)
            {
                case ROOM_TYPE:
                    _presetManager.CreateRoom(_folderInputField.text, width, height, _fillSpaceToggle.isOn);
                    break;
                case LOCATION_TYPE:
                    _presetManager.CreateLocation(_folderInputField.text, width, height, _fillSpaceToggle.isOn);
                    break;
                case VERTCORRIDOR_TYPE:
                    // The boolean picks the corridor orientation: true for the vertical type and
                    // false for the horizontal type. Both orientations share the same call.
                    _presetManager.CreateCorridor(_folderInputField.text, true, width, height, _fillSpaceToggle.isOn);
                    break;
                case HORIZCORRIDOR_TYPE:
                    _presetManager.CreateCorridor(_folderInputField.text, false, width, height, _fillSpaceToggle.isOn);
                    break;
            }
            // Closes the window and the presets grid and returns to the preset editor screen after creating.
            gameObject.SetActive(false);
            SingletonMonoBehaviour<GameEditorUI>.Instance.PresetsGridScreen.Hide();
            SingletonMonoBehaviour<GameEditorUI>.Instance.MapPresetEditorScreen.Show();
        }

        private void OnCancelButtonClick()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Index 0 is the blank entry added by InitFoldersDropdown. Because empty names are
        /// skipped, choosing it leaves whatever the user typed in the folder field.
        /// </summary>
        private void OnFoldersDropdownValueChanged(int value)
        {
            var folderName = _foldersDropdown.options[value].text;
            if (!string.IsNullOrEmpty(folderName))
            {
                _folderInputField.text = folderName;
            }
        }

        /// <summary>
        /// Builds the options as one blank entry followed by the distinct, non-empty folder names
        /// of all loaded presets, sorted. For example, presets with folders "b", "", "a" and "b"
        /// give the options "", "a" and "b".
        /// </summary>
        private void InitFoldersDropdown()
        {
            _foldersDropdown.ClearOptions();
            var optionsList = new List<Dropdown.OptionData>();
            // The list is borrowed from Unity's collection pool. It must be released at the end
            // and not kept after that.
            var folders = CollectionPool<List<string>, string>.Get();

            optionsList.Add(new Dropdown.OptionData(""));
            
            foreach (var loadedPreset in SingletonMonoBehaviour<GameEditorApplication>.Instance.PresetLoader.LoadedPresets)
            {
                if (string.IsNullOrEmpty(loadedPreset.folder))
                {
                    continue;
                }

                // List.Contains removes duplicate folder names, so each folder appears only once
                // however many presets it holds.
                if (folders.Contains(loadedPreset.folder))
                {
                    continue;
                }
                folders.Add(loadedPreset.folder);
            }

            foreach (var folder in folders.OrderBy(t=>t))
            {
                optionsList.Add(new Dropdown.OptionData(folder));
            }

            _foldersDropdown.AddOptions(optionsList);
            // The pooled list is released only after its contents have been copied into
            // optionsList.
            CollectionPool<List<string>, string>.Release(folders);
        }
    }
}
