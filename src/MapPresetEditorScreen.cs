using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// The screen around the map while a preset is edited: save, properties, resize, the way back
    /// to the presets grid, and the mercenary profile and class that a test game in the editor
    /// starts with.
    /// </summary>
    public class MapPresetEditorScreen : MonoBehaviour
    {
        [SerializeField] private Text _captionLabel;
        [SerializeField] private Button _presetsButton;
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _propertiesButton;
        [SerializeField] private Button _resizeButton;
        [SerializeField] private PresetPropertiesPanel _presetPropertiesPanel;
        [SerializeField] private ResizePresetPanel _resizePresetPanel;
        [SerializeField] private Dropdown _mercProfileDropdown;
        [SerializeField] private Dropdown _mercClassDropdown;

        [Inject(false)] private readonly PresetManager _presetManager;
        [Inject(false)] private readonly CurrentPreset _currentPreset;

        private List<string> _mercProfileIds = new List<string>();
        private List<string> _mercClassIds = new List<string>();

        public string SelectedMercProfile => _mercProfileIds[_mercProfileDropdown.value];
        public string SelectedMercClass => _mercClassIds[_mercClassDropdown.value];

        /// <summary>
        /// Runs once the editor state is resolved and the Data tables are loaded.
        /// </summary>
        public void Initialize()
        {
            _presetPropertiesPanel.Initialize(_presetManager);
            _resizePresetPanel.Initialize(_presetManager);
            _mercProfileIds = Data.MercenaryProfiles.Ids.ToList();
            _mercClassIds = Data.MercenaryClasses.Ids.ToList();
            FillDropdown(_mercProfileDropdown, _mercProfileIds);
            FillDropdown(_mercClassDropdown, _mercClassIds);
        }

        public void Show()
        {
            var preset = _currentPreset.Preset;
            _captionLabel.text = preset == null
                ? string.Empty
                : $"{preset.folder}\\{preset.binaryId} ({preset.presetType})";
            gameObject.SetActive(true);
        }

        private void Awake()
        {
            _presetsButton.onClick.AddListener(OnPresetsButtonClicked);
            _saveButton.onClick.AddListener(OnSaveButtonClicked);
            _propertiesButton.onClick.AddListener(OnPropertiesButtonClicked);
            _resizeButton.onClick.AddListener(OnResizeButtonClicked);
        }

        /// <summary>
        /// The screen stays open under the grid, so cancelling there returns to the same preset.
        /// </summary>
        private void OnPresetsButtonClicked()
        {
            SingletonMonoBehaviour<GameEditorUI>.Instance.PresetsGridScreen.Show(true);
        }

        private void OnSaveButtonClicked()
        {
            _presetManager.SavePreset();
        }

        private void OnPropertiesButtonClicked()
        {
            _presetPropertiesPanel.Show(_currentPreset);
        }

        private void OnResizeButtonClicked()
        {
            _resizePresetPanel.Show(_currentPreset.Preset);
        }

        private static void FillDropdown(Dropdown dropdown, List<string> ids)
        {
            dropdown.ClearOptions();
            var options = new List<Dropdown.OptionData>();
            foreach (var id in ids)
            {
                options.Add(new Dropdown.OptionData(id));
            }
            dropdown.AddOptions(options);
            dropdown.value = 0;
        }
    }
}
