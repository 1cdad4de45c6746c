/*
 * Shows every loaded preset as an icon in a grid, grouped into virtual folders built from each
 * preset's backslash-separated folder path. Both Show overloads reset the screen state and call
 * RefreshPanels. RefreshPanels rebuilds a map from preset to the stations that use it, destroys
 * the old icons, and creates folder icons for subfolders of the current folder and preset icons
 * for presets directly inside it, after the ignore list and the room-type filter. Icons report
 * clicks through PresetSelected and FolderSelected, and Update shows or hides the buttons to match
 * the selection and the flags. Open either passes the chosen preset to a caller's callback or
 * opens it in the map preset editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Implements both listener interfaces so that each icon created in RefreshPanels can report
    /// clicks back to this screen through PresetSelected and FolderSelected.
    /// </summary>
    public class PresetsGridScreen : MonoBehaviour, IPresetSelectedListener, IFolderSelectedListener
    {
        [SerializeField]
        private Text _noPresetsLabel;
        [SerializeField]
        private Text _captionLabel;
        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private Button _openButton;
        [SerializeField]
        private Button _createButton;
        [SerializeField]
        private Button _removeButton;
        [SerializeField]
        private Button _backButton;
        [SerializeField]
        private Button _duplicateButton;
        [SerializeField]
        private PresetIcon _presetIconPrefab;
        [SerializeField]
        private FolderIcon _folderIconPrefab;
        [SerializeField]
        private Transform _presetIconsParent;
        [SerializeField]
        private DescriptorsCollection _operations;
        [SerializeField]
        private DescriptorsCollection _stations;
        [Inject(false)]
        private readonly CurrentPreset _currentPreset;
        [Inject(false)]
        private readonly PresetManager _presetManager;
        [Inject(false)]
        private readonly PresetLoader _presetLoader;
        /// <summary>
        /// These icons are instantiated and owned by this screen, and every RefreshPanels destroys
        /// and recreates them.
        /// </summary>
        private readonly List<PresetIcon> _presetIcons = new List<PresetIcon>();
        private readonly List<FolderIcon> _folderIcons = new List<FolderIcon>();
        /// <summary>
        /// Null means nothing is selected. Open, Duplicate and Remove are only shown when it is
        /// set, because their handlers dereference it.
        /// </summary>
        private PresetIcon _selectedIcon;
        /// <summary>
        /// Backslash-separated path of the folder being viewed, for example "A\\B", or empty at the
        /// root.
        /// </summary>
        private string _insideFolderName = string.Empty;
        private PresetGridRoomTypeFilter _presetGridRoomTypeFilter;
        /// <summary>
        /// Maps a preset binaryId to the ids of the stations whose generation plans reference it.
        /// It is rebuilt on each refresh and handed to each icon.
        /// </summary>
        private Dictionary<int, List<string>> _cachedPresets = new Dictionary<int, List<string>>();
        /// <summary>
        /// Binary ids of presets to leave out of the grid. It may be null when the picker overload
        /// is given null.
        /// </summary>
        private List<int> _ignoreRooms;
        /// <summary>
        /// When set, Open returns the choice to this callback instead of opening the editor.
        /// </summary>
        private Action<int, PresetType> _presetSelected;
        private Action _failedSelectPreset;
        private bool _allowLeaveScreen;
        private bool _allowCreateOrRemove;

        /// <summary>
        /// Browsing mode: no callbacks, no ignore list, no type filter, create and remove allowed,
        /// starting at the root folder.
        /// </summary>
        public void Show(bool allowLeaveScreen)
        {
            gameObject.SetActive(true);
            _allowLeaveScreen = allowLeaveScreen;
            _allowCreateOrRemove = true;
            _ignoreRooms = new List<int>();
            _presetSelected = null;
            _failedSelectPreset = null;
            _presetGridRoomTypeFilter = PresetGridRoomTypeFilter.All;
            _insideFolderName = string.Empty;
            RefreshPanels();
            // Called directly so the buttons match the new state at once, without waiting for the
            // next frame.
            Update();
        }

        /// <summary>
        /// Picker mode: a caller restricts which presets are listed and receives the chosen
        /// binaryId and type. failedSelectPreset runs if the user cancels.
        /// </summary>
        public void Show(PresetGridRoomTypeFilter presetGridRoomTypeFilter, List<int> ignoreRooms, bool allowCreateOrRemove, Action<int, PresetType> presetSelected, Action failedSelectPreset = default)
        {
            gameObject.SetActive(true);
            _allowLeaveScreen = true;
            _ignoreRooms = ignoreRooms;
            _presetSelected = presetSelected;
            _failedSelectPreset = failedSelectPreset;
            _presetGridRoomTypeFilter = presetGridRoomTypeFilter;
            _allowCreateOrRemove = allowCreateOrRemove;
            _insideFolderName = string.Empty;
            RefreshPanels();
            Update();
        }

        /// <summary>
        /// Selects, without opening, the first icon in the current folder view with this binaryId.
        /// Nothing happens if the preset is in another folder or was filtered out.
        /// </summary>
        public void Select(int binaryId)
        {
            foreach (PresetIcon presetIcon in _presetIcons)
            {
                if (presetIcon.Header.binaryId == binaryId)
                {
                    PresetSelected(presetIcon, false);
                    return;
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Deselects every other icon so at most one stays highlighted. A double click goes
        /// straight to Open.
        /// </summary>
        public void PresetSelected(PresetIcon selected, bool doubleClicked)
        {
            _selectedIcon = selected;
            foreach (PresetIcon presetIcon in _presetIcons)
            {
                if (presetIcon != selected)
                {
                    presetIcon.Diselect();
                }
            }
            selected.Select();
            if (doubleClicked)
            {
                OnOpenButtonClicked();
            }
        }

        /// <summary>
        /// Single clicks on folders are ignored. A double click clears the selection and descends
        /// into the folder's full path.
        /// </summary>
        public void FolderSelected(FolderIcon folderIcon, bool doubleClicked)
        {
            if (!doubleClicked)
            {
                return;
            }
            foreach (PresetIcon presetIcon in _presetIcons)
            {
                presetIcon.Diselect();
            }
            _selectedIcon = null;
            _insideFolderName = folderIcon.FullPathName;
            RefreshPanels();
        }

        private void Awake()
        {
            _cancelButton.onClick.AddListener(OnCancelButtonClicked);
            _openButton.onClick.AddListener(OnOpenButtonClicked);
            _createButton.onClick.AddListener(OnCreateButtonClicked);
            _removeButton.onClick.AddListener(OnRemoveButtonClicked);
            _backButton.onClick.AddListener(OnBackButtonClicked);
            _duplicateButton.onClick.AddListener(OnDuplicateButtonClicked);
        }

        /// <summary>
        /// Runs every frame while active. Cancel appears only when leaving is allowed and there is
        /// something to go back to: any loaded preset or a current preset. hasPresets counts all
        /// loaded presets, not only those visible in this folder.
        /// </summary>
        private void Update()
        {
            bool isSelected = _selectedIcon != null;
            bool hasPresets = _presetLoader.LoadedPresets.Any();
            _cancelButton.gameObject.SetActive(_allowLeaveScreen && (hasPresets || _currentPreset.Preset != null));
            _openButton.gameObject.SetActive(isSelected);
            _duplicateButton.gameObject.SetActive(isSelected);
            _removeButton.gameObject.SetActive(isSelected && _allowCreateOrRemove);
            _createButton.gameObject.SetActive(_allowCreateOrRemove);
            _noPresetsLabel.gameObject.SetActive(!hasPresets);
        }

        /// <summary>
        /// Rebuilds the whole grid for _insideFolderName. Selection is always cleared here, so
        /// callers that change folders need not restore it.
        /// </summary>
        private void RefreshPanels()
        {
            // The station cache is rebuilt from scratch on each refresh by loading every world
            // structure and generation plan.
            _cachedPresets.Clear();
            CachePresets(_stations);
            CachePresets(_operations);

            _captionLabel.text = _insideFolderName;
            foreach (PresetIcon presetIcon in _presetIcons)
            {
                Destroy(presetIcon.gameObject);
            }
            _presetIcons.Clear();
            foreach (FolderIcon folderIcon in _folderIcons)
            {
                Destroy(folderIcon.gameObject);
            }
            _folderIcons.Clear();
            _selectedIcon = null;
            _backButton.gameObject.SetActive(!string.IsNullOrEmpty(_insideFolderName));
            PresetScreenshotMaker.RefreshThumbnails = false;
            foreach (PresetHeader preset in _presetLoader.LoadedPresets)
            {
                // A preset lying deeper than, or outside, the current folder only contributes a
                // folder icon. For example, inside "A", the folder "A\\B\\C" yields "B", while "X"
                // yields null and is skipped.
                if (!string.IsNullOrEmpty(preset.folder) && !preset.folder.Equals(_insideFolderName))
                {
                    var folderName = GetCurrentFolderName(_insideFolderName, preset.folder);
                    if (folderName != null)
                    {
                        AddFolder(_insideFolderName, folderName);
                    }
                }
                else if (!string.IsNullOrEmpty(preset.folder) || string.IsNullOrEmpty(_insideFolderName))
                {
                    // Reached when the preset's folder equals the current one, or when both are
                    // empty at the root. Folderless presets are hidden while inside a folder.
                    if (_ignoreRooms != null && _ignoreRooms.IndexOf(preset.binaryId) != -1)
                    {
                        continue;
                    }
                    // Every room or corridor filter excludes Location presets.
                    if (preset.presetType == PresetType.Location && (_presetGridRoomTypeFilter == PresetGridRoomTypeFilter.Rooms || _presetGridRoomTypeFilter == PresetGridRoomTypeFilter.RoomsWithSpawnPoints || _presetGridRoomTypeFilter == PresetGridRoomTypeFilter.RoomsWithLevelExits || _presetGridRoomTypeFilter == PresetGridRoomTypeFilter.Corridors))
                    {
                        continue;
                    }
                    if (preset.presetType == PresetType.Room && _presetGridRoomTypeFilter == PresetGridRoomTypeFilter.Locations)
                    {
                        continue;
                    }
                    // For this filter, only rooms with a level entry are kept.
                    if (_presetGridRoomTypeFilter == PresetGridRoomTypeFilter.RoomsWithSpawnPoints && (preset.presetType != PresetType.Room || !HasPresetEntries(preset)))
                    {
                        continue;
                    }
                    if (_presetGridRoomTypeFilter == PresetGridRoomTypeFilter.RoomsWithLevelExits && (preset.presetType != PresetType.Room || !HasPresetExits(preset)))
                    {
                        continue;
                    }
                    // The Corridors filter keeps only horizontal and vertical corridor presets.
                    if (preset.presetType != PresetType.HorizCorridor && preset.presetType != PresetType.VertCorridor && _presetGridRoomTypeFilter == PresetGridRoomTypeFilter.Corridors)
                    {
                        continue;
                    }

                    var presetIcon = Instantiate(_presetIconPrefab).GetComponent<PresetIcon>();
                    presetIcon.transform.SetParent(_presetIconsParent, false);
                    // If no plan references the preset, stations stays null and the icon is
                    // initialized with null.
                    _cachedPresets.TryGetValue(preset.binaryId, out var stations);
                    presetIcon.Initialize(preset, this, stations);
                    _presetIcons.Add(presetIcon);
                }
            }
            SortFolders();
            PresetScreenshotMaker.RefreshThumbnails = true;
        }

        /// <summary>
        /// True if the metadata lists level entries, or if any obstacle's prefab, looked up by name
        /// through the factory, carries a LevelEntry component. Stops at the first match.
        /// </summary>
        private bool HasPresetEntries(PresetHeader preset)
        {
            if (preset.mapMetadata.LevelEntries.Count > 0)
            {
                return true;
            }
            var mapObstacles = preset.mapMetadata.MapObstacles;
            foreach (var obstacle in mapObstacles)
            {
                if (SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(obstacle.ObstacleName).gameObject.GetComponent<LevelEntry>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as HasPresetEntries, but for level exits and the LevelExit component.
        /// </summary>
        private bool HasPresetExits(PresetHeader preset)
        {
            if (preset.mapMetadata.LevelExits.Count > 0)
            {
                return true;
            }
            var mapObstacles = preset.mapMetadata.MapObstacles;
            foreach (var obstacle in mapObstacles)
            {
                if (SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(obstacle.ObstacleName).gameObject.GetComponent<LevelExit>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first folder below currentPath on the way to presetFolder, or null if
        /// presetFolder is not under it. Trace: "A" and "A\\B\\C" give the prefix match, '\\' at
        /// index 1, substring "B\\C", result "B". At the root, "" and "X\\Y" give "X". The caller
        /// never passes equal paths, which would make Substring run past the end.
        /// </summary>
        private string GetCurrentFolderName(string currentPath, string presetFolder)
        {
            if (presetFolder.Length < currentPath.Length)
            {
                return null;
            }
            for (int i = 0; i < currentPath.Length; i++)
            {
                if (!currentPath[i].Equals(presetFolder[i]))
                {
                    return null;
                }
            }
            // The separator check stops sibling folders that share a prefix, such as "AB" under
            // "A", from being treated as children.
            if (!string.IsNullOrEmpty(currentPath) && presetFolder.Length > currentPath.Length && presetFolder[currentPath.Length] != '\\')
            {
                return null;
            }
            var folders = presetFolder.Substring(string.IsNullOrEmpty(currentPath) ? currentPath.Length : currentPath.Length + 1).Split('\\');
            return folders[0];
        }

        /// <summary>
        /// Drops the last path segment: "A\\B\\C" becomes "A\\B", and "A" becomes the empty root
        /// because the loop then runs zero times.
        /// </summary>
        private string RemoveLastSubfolder(string path)
        {
            var folders = path.Split('\\');
            if (folders.Length == 0)
            {
                return string.Empty;
            }
            var folder = string.Empty;
            for (int i = 0; i < folders.Length - 1; i++)
            {
                folder += i == 0 ? folders[i] : "\\" + folders[i];
            }

            return folder;
        }

        /// <summary>
        /// Many presets in the same subfolder produce the same folder name, so an icon is only
        /// created for a name not seen yet. New folders are moved first so that they come before
        /// the preset icons.
        /// </summary>
        private void AddFolder(string path, string folderName)
        {
            FolderIcon folderIcon = null;  
            foreach (var folderKey in _folderIcons)
            {
                if (folderKey.FolderName.Equals(folderName))
                {
                    folderIcon = folderKey;
                    break;
                }
            }
            if (folderIcon == null)
            {
                var newFolderIcon = Instantiate(_folderIconPrefab).GetComponent<FolderIcon>();
                newFolderIcon.transform.SetParent(_presetIconsParent, false);
                newFolderIcon.transform.SetAsFirstSibling();
                newFolderIcon.Initialize(path, folderName, this);
                _folderIcons.Add(newFolderIcon);
            }
        }

        /// <summary>
        /// Hides the screen before telling the caller that nothing was chosen.
        /// </summary>
        private void OnCancelButtonClicked()
        {
            Hide();
            _failedSelectPreset?.Invoke();
        }

        /// <summary>
        /// Requires a selection, which the button's visibility ensures. In picker mode the caller
        /// gets the result. Otherwise the preset is opened through the manager and the editor
        /// screen is shown.
        /// </summary>
        private void OnOpenButtonClicked()
        {
            if (_presetSelected != null)
            {
                _presetSelected.Invoke(_selectedIcon.Header.binaryId, _selectedIcon.Header.presetType);
                Hide();
                return;
            }
            _presetManager.OpenPreset(_selectedIcon.Header);
            Hide();
            SingletonMonoBehaviour<GameEditorUI>.Instance.MapPresetEditorScreen.Show();
        }

        /// <summary>
        /// The new preset is created in the folder currently being viewed.
        /// </summary>
        private void OnCreateButtonClicked()
        {
            SingletonMonoBehaviour<GameEditorUI>.Instance.CreatePresetWindow.Show(_insideFolderName);
        }

        /// <summary>
        /// Removes the selected preset, then rebuilds the grid, which clears the selection again.
        /// </summary>
        private void OnRemoveButtonClicked()
        {
            _presetManager.RemovePreset(_selectedIcon.Header);
            _selectedIcon = null;
            RefreshPanels();
        }

        /// <summary>
        /// Goes up one level, for example from "A\\B" to "A", after clearing the selection.
        /// </summary>
        private void OnBackButtonClicked()
        {
            foreach (PresetIcon presetIcon in _presetIcons)
            {
                presetIcon.Diselect();
            }
            _selectedIcon = null;
            _insideFolderName = RemoveLastSubfolder(_insideFolderName);
            RefreshPanels();
        }

        /// <summary>
        /// The duplicate window receives the current folder and the selected preset's header.
        /// </summary>
        private void OnDuplicateButtonClicked()
        {
            SingletonMonoBehaviour<GameEditorUI>.Instance.DuplicatePresetWindow.Show(_insideFolderName, _selectedIcon.Header);
        }

        /// <summary>
        /// For each descriptor it loads the world structure and looks up the descriptor's station
        /// id. It then walks every location's plan rules and records that station against each
        /// preset binaryId, without duplicates. Example: preset 7 used by stations "s1" and "s2"
        /// maps to ["s1", "s2"].
        /// </summary>
        private void CachePresets(DescriptorsCollection descriptors)
        {
            foreach (var descriptor in descriptors.Descriptors)
            {
                var worldStructure = GameWorldStructure.LoadWorldStructure(string.Empty, descriptor as TextAsset);
                descriptors.TryGetId(descriptor, out var stationId);
                foreach (var location in worldStructure.Locations)
                {
                    DungeonGenerationPlanLoader.LoadPlan(out DungeonGenerationPlan plan, location.UniqueInternalID, false);
                    // Locations without a loadable plan are skipped.
                    if (plan != null)
                    {
                        foreach (var rule in plan.Rules)
                        {
                            foreach (var id in rule.PresetBinaryIds)
                            {
                                if (_cachedPresets.ContainsKey(id))
                                {
                                    if (!_cachedPresets[id].Contains(stationId))
                                    {
                                        _cachedPresets[id].Add(stationId);
                                    }
                                }
                                else
                                {
                                    _cachedPresets.Add(id, new List<string> { stationId });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each folder moved to the front pushes the earlier ones back, so iterating in descending
        /// order leaves them ascending. C, B, A moved in turn gives A, B, C ahead of the presets.
        /// </summary>
        private void SortFolders()
        {
            foreach (FolderIcon folderIcon in _folderIcons.OrderByDescending(t => t.FolderName))
            {
                folderIcon.transform.SetAsFirstSibling();
            }
        }
    }
}
