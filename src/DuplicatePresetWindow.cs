/*
 * A modal window that copies an existing preset into a folder chosen by the user, then opens the
 * preset editor screen. Show records which preset to copy and rebuilds the folder dropdown from
 * the loaded presets. The dropdown only writes into the folder field, which stays free to edit.
 * The confirm button passes the field's text and the recorded header to
 * PresetManager.DuplicatePreset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class DuplicatePresetWindow : MonoBehaviour
    {
        [SerializeField] private Button _createPresetButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private InputField _folderInputField;
        [SerializeField] private Dropdown _foldersDropdown;

        [Inject] private readonly PresetManager _presetManager;

        /// <summary>
        /// The preset to copy. It is set only by Show, so confirming before Show has ever run
        /// passes null to DuplicatePreset.
        /// </summary>
        private PresetHeader _presetHeader;
        
        public void Show(string currentFolder, PresetHeader presetHeader)
        {
            _folderInputField.text = currentFolder;
            _presetHeader = presetHeader;
            InitFoldersDropdown();
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            _createPresetButton.onClick.AddListener(OnCreatePresetButtonClick);
            _cancelButton.onClick.AddListener(OnCancelButtonClick);
            _foldersDropdown.onValueChanged.AddListener(OnFoldersDropdownValueChanged);
        }

        private void OnCreatePresetButtonClick()
        {
            // The folder comes from the input field, not the dropdown, so typed text wins over the
            // last dropdown choice.
            _presetManager.DuplicatePreset(_folderInputField.text, _presetHeader);
            gameObject.SetActive(false);
            SingletonMonoBehaviour<GameEditorUI>.Instance.PresetsGridScreen.Hide();
            SingletonMonoBehaviour<GameEditorUI>.Instance.MapPresetEditorScreen.Show();
        }

        private void OnCancelButtonClick()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The blank first option does nothing, so choosing it keeps the folder text already in the
        /// field.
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
        /// Fills the dropdown with a blank entry, then each distinct non-empty preset folder in
        /// sorted order. The temporary set of names comes from Unity's collection pool and is
        /// returned once the options have been added.
        /// </summary>
        private void InitFoldersDropdown()
        {
            _foldersDropdown.ClearOptions();
            var optionsList = new List<Dropdown.OptionData>();
            var folders = CollectionPool<List<string>, string>.Get();

            optionsList.Add(new Dropdown.OptionData(""));
            
            foreach (var loadedPreset in SingletonMonoBehaviour<GameEditorApplication>.Instance.PresetLoader.LoadedPresets)
            {
                if (string.IsNullOrEmpty(loadedPreset.folder))
                {
                    continue;
                }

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
            CollectionPool<List<string>, string>.Release(folders);
        }
    }
}
