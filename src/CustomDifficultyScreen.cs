/*
 * Runs the custom difficulty screen. At Awake, setting records are grouped by page, and one page
 * plus tab button is instantiated for each group. The preset dropdown lists every data preset
 * followed by a Custom entry. The working preset is always a deep clone, so edits never touch the
 * data presets, and the first edit while a named preset is active swaps in a Custom clone carrying
 * the current values. Choosing a preset pushes its values into every page with _isUpdatingUI
 * raised, so control callbacks during that refresh are not taken as edits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu)]
    public class CustomDifficultyScreen : MonoBehaviour
    {
        /// <summary>
        /// Empty default handler, so the event can be raised without a null check.
        /// </summary>
        public event Action<int, DifficultyPreset> OnNewGameStart = (_, _) => { };
        
        [SerializeField]
        private CommonButton _backBtn;
        [SerializeField]
        private CommonButton _startBtn;
        [SerializeField]
        private CommonButton _resetBtn;
        [SerializeField]
        private QDropdown _presetDropdown;
        [SerializeField]
        private Transform _buttonParent;
        [SerializeField]
        private Transform _pageParent;
        [SerializeField]
        private CustomDifficultyPage _pagePrefab;
        [SerializeField]
        private CommonButton _buttonPrefab;

        private DifficultyPreset _preset;
        private DifficultyPreset _customPreset;
        
        /// <summary>
        /// Parallel lists: the dropdown label at index i belongs to the preset id at index i, with
        /// Custom always last.
        /// </summary>
        private List<string> _presetOptions = new List<string>();
        private List<string> _presetIds = new List<string>();
        private Dictionary<string, CustomDifficultyPage> _pages = new Dictionary<string, CustomDifficultyPage>();
        private Dictionary<string, CommonButton> _pageButtons = new Dictionary<string, CommonButton>();
        private Dictionary<string, List<DifficultySettingsRecord>> _settingsByPage = new Dictionary<string, List<DifficultySettingsRecord>>();

        /// <summary>
        /// Set by Configure and passed on with the preset both when starting and when going back.
        /// </summary>
        private int _slotId;
        /// <summary>
        /// True while values are being pushed into controls; OnSettingChanged ignores any change
        /// raised in that window.
        /// </summary>
        private bool _isUpdatingUI;

        public void Configure(int slotId)
        {
            _slotId = slotId;

            // A preset set earlier is kept; only a missing one falls back to the configured
            // default.
            if (_preset == null)
            {
                UnityEngine.Debug.Log("There is no preset injected! Setting default");
                SetPreset(Data.Global.DefaultDifficulty);
            }
            UnityEngine.Debug.Log($"Difficulty preset chosen: {_preset.Id}");
        }

        #region UI Methods
        /// <summary>
        /// Relies on Awake having built the pages; the default page id must be one of the page
        /// names, or the button lookup throws KeyNotFoundException.
        /// </summary>
        private void OnEnable()
        {
            ShowPage(Data.Global.DefaultDifficultyPage);
            UI.Navigation.Select(_pageButtons[Data.Global.DefaultDifficultyPage]);
        }

        /// <summary>
        /// The custom copy is cloned from the current preset on each switch, so it starts from the
        /// values the UI shows.
        /// </summary>
        private void SwitchToCustomPreset()
        {
            // When the custom copy is already the working preset, it is kept rather than recloned,
            // so earlier custom edits survive.
            if (_preset != _customPreset)
            {
                _customPreset = _preset.DeepClone();
            }
            _customPreset.Id = "Custom";
            _preset = _customPreset;

           // If this selection raises OnDropdownChanged, OnPresetSelected returns early for
           // Custom, so the switch is not undone.
           var index = _presetIds.IndexOf("Custom");
            if (index >= 0)
            {
                _presetDropdown.SetValue(index);
            }
        }

        /// <summary>
        /// Page names come from LoadAndGroupSettings, which must run first. The button lambda
        /// captures the page name of its own iteration, and the button's child named Border becomes
        /// the page's selection marker.
        /// </summary>
        private void GeneratePages()
        {
            foreach (var pageName in _settingsByPage.Keys)
            {
                var page = Instantiate(_pagePrefab, _pageParent);

                var pageButton = Instantiate(_buttonPrefab, _buttonParent).GetComponent<CommonButton>();
                pageButton.ChangeLabel($"ui.label.{pageName}");
                pageButton.OnClick += (_, _) => ShowPage(pageName);
                page.SetButtonBorder(pageButton.transform.Find("Border").GetComponent<UnityEngine.UI.Image>());

                page.OnSettingsChanged += OnSettingChanged;

                _pages[pageName] = page;
                _pageButtons[pageName] = pageButton;

                foreach (var setting in _settingsByPage[pageName])
                {
                    page.AddElement(setting, _preset);
                }

                page.RefreshNavigationTransitions();
            }
        }

        /// <summary>
        /// Hides every page, then shows the requested one if it exists; an unknown name leaves all
        /// pages hidden.
        /// </summary>
        private void ShowPage(string pageName)
        {
            foreach (var page in _pages.Values)
            {
                page.Hide();
            }

            if (_pages.ContainsKey(pageName))
            {
                _pages[pageName].Show();
            }
        }
        #endregion

        #region Logic methods
        /// <summary>
        /// Changes raised during a UI refresh are dropped. On a named preset, the change first
        /// switches to the Custom copy, and the value is then written by reflection to the property
        /// named after the setting id; an unknown id is skipped.
        /// </summary>
        private void OnSettingChanged(string settingId, object value)
        {
            if (_isUpdatingUI)
            {
                return;
            }

            if (_preset.Id != "Custom")
            {
                SwitchToCustomPreset();
            }

            var preset = _preset;
            preset.GetType().GetProperty(settingId)?.SetValue(preset, value);
        }

        private void LoadAndGroupSettings()
        {
            foreach (var setting in Data.DifficultySettings.Records)
            {
                if (!_settingsByPage.ContainsKey(setting.Page))
                {
                    _settingsByPage[setting.Page] = new List<DifficultySettingsRecord>();
                }
                _settingsByPage[setting.Page].Add(setting);
            }
        }
        #endregion

        #region Unity Events
        private void Awake()
        {
            _backBtn.OnClick += BackBtnOnClick;
            _startBtn.OnClick += StartBtnOnClick;
            _resetBtn.OnClick += ResetBtnOnClick;
            
            // Order matters: settings are grouped before the pages are generated from them.
            LoadAndGroupSettings();
            PopulatePresetDropdown();
            GeneratePages();
        }

        private void PopulatePresetDropdown()
        {
            _presetOptions.Clear();
            _presetIds.Clear();
            
            foreach (var preset in Data.DifficultyPresets)
            {
                _presetOptions.Add(Localization.Get($"ui.difficulty.{preset.Key}.name"));
                _presetIds.Add(preset.Key);
            }
 
            _presetOptions.Add(Localization.Get($"ui.difficulty.Custom.name"));
            _presetIds.Add("Custom");
 
            _presetDropdown.Initialize(_presetOptions, 1);
            _presetDropdown.OnDropdownChanged += OnPresetSelected;
        }

        /// <summary>
        /// Picking Custom does nothing, so the working preset stays as it is.
        /// </summary>
        private void OnPresetSelected(int index)
        {
            var selectedPresetId = _presetIds[index];
            if (selectedPresetId == "Custom")
            {
                return;
            }
            SetPreset(selectedPresetId);
        }

        /// <summary>
        /// A named preset is deep-cloned from the data and stamped with its id, so edits stay
        /// local. For Custom, an existing custom copy is reused; otherwise the current preset is
        /// cloned as its starting point. UpdateUIFromPreset clears the flag set here.
        /// </summary>
        private void SetPreset(string presetId)
        {
            _isUpdatingUI = true;
            if (presetId == "Custom")
            {
                if (_customPreset == null)
                {
                    _customPreset = _preset.DeepClone();
                    _customPreset.Id = "Custom";
                }
                _preset = _customPreset;
            }
            else
            {
                _preset = Data.DifficultyPresets[presetId].DeepClone();
                _preset.Id = presetId;
            }

            UpdateUIFromPreset();
        }

        /// <summary>
        /// Re-pushes every setting of each page; UpdateElement adds any missing controls, and
        /// navigation is rebuilt after each page.
        /// </summary>
        private void UpdateUIFromPreset()
        {
            _isUpdatingUI = true;

            foreach (var page in _pages)
            {
                foreach (var setting in _settingsByPage[page.Key])
                {
                    page.Value.UpdateElement(setting, _preset);
                }
                page.Value.RefreshNavigationTransitions();
            }
            _isUpdatingUI = false;
        }

        /// <summary>
        /// Selects the dropdown entry whose id equals the label; with no match the dropdown is left
        /// unchanged.
        /// </summary>
        private void SetValueByLabel(string label)
        {
            for (int i=0; i < _presetIds.Count; ++i)
            {
                if (_presetIds[i] == label)
                {
                    _presetDropdown.SetValue(i);
                }
            }
        }

        private void BackBtnOnClick(CommonButton obj, int clickCount)
        {
            // Hands the slot and the current preset back to DifficultyScreen before navigating
            // back.
            UI.Chain<DifficultyScreen>()
                .Invoke(v => v.Configure(_slotId, _preset))
                .Back();
        }

        private void StartBtnOnClick(CommonButton obj, int clickCount)
        {
            OnNewGameStart(_slotId, _preset);
        }

        private void ResetBtnOnClick(CommonButton obj, int count)
        {
            // Resets the values first, then moves the dropdown to the default entry.
            SetPreset(Data.Global.DefaultDifficulty);
            SetValueByLabel(Data.Global.DefaultDifficulty);
        }
        #endregion
    }
}
