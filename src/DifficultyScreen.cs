/*
 * Lets the player pick a difficulty preset for a save slot and then start a new game with it.
 * Configure stores the slot and preset. OnEnable builds one pooled panel for each entry in
 * Data.DifficultyPresets and selects the panel that matches the stored preset. A panel's switch
 * event changes both the highlight and the stored preset, and the start button raises
 * OnNewGameStart with the slot and preset. A preset must be set before the screen is enabled,
 * because OnEnable and AddPanel read _preset.Id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu, false, false)]
    public class DifficultyScreen : MonoBehaviour
    {
        [SerializeField] private Pool _difficultyPanelPool;
        [SerializeField] private GameObject _contentParent;
        [SerializeField] private CommonButton _backBtn;
        [SerializeField] private CommonButton _customizeBtn;
        [SerializeField] private CommonButton _startBtn;

        /// <summary>
        /// Panels currently on screen. Each one is subscribed to PanelOnDifficultySwitch and goes
        /// back to the pool only through FreePanels.
        /// </summary>
        private readonly List<DifficultyPanel> _panels = new List<DifficultyPanel>();

        private DifficultyPreset _preset;
        private int _slotId;

        /// <summary>
        /// Starts as an empty lambda, so Invoke works even when nothing has subscribed.
        /// </summary>
        public event Action<int, DifficultyPreset> OnNewGameStart = (a, b) => { };

        public void Configure(int slotId, DifficultyPreset difficultyPreset = null)
        {
            _slotId = slotId;
            // A preset passed in always replaces the current one. Passing null keeps any earlier
            // selection and only loads Global.DefaultDifficulty when nothing is selected yet.
            if (difficultyPreset != null)
            {
                _preset = difficultyPreset;
            }
            else
            {
                if (_preset == null)
                {
                    _preset = Data.DifficultyPresets[Data.Global.DefaultDifficulty];
                    // The preset's Id is set to its dictionary key, because panels and the
                    // selection are matched by comparing PresetId against _preset.Id.
                    _preset.Id = Data.Global.DefaultDifficulty;
                }
            }
        }

        private void Awake()
        {
            _backBtn.OnClick += BackBtnOnClick;
            _customizeBtn.OnClick += CustomizeBtnOnClick;
            _startBtn.OnClick += StartBtnOnClick;
        }

        private void OnEnable()
        {
            // Old panels are released before new ones are added, so enabling the screen again
            // gives neither duplicate panels nor duplicate handlers.
            FreePanels();
            foreach (var kv in Data.DifficultyPresets)
            {
                AddPanel(kv.Key, kv.Value);
            }

            // Moves UI navigation focus to the panel whose id equals the current preset's id.
            foreach (var panel in _panels)
            {
                if (panel.PresetId == _preset.Id)
                {
                    UI.Navigation.Select(panel);
                }
            }
        }

        private void AddPanel(string id, DifficultyPreset preset)
        {
            DifficultyPanel panel = _difficultyPanelPool.Take().GetComponent<DifficultyPanel>();
            // The cast throws InvalidCastException if a preset's ContentDescriptor is some other
            // type.
            DifficultyPresetDescriptor descriptor = (DifficultyPresetDescriptor)preset.ContentDescriptor;
            // With worldPositionStays set to false, the panel keeps its local layout under the
            // content parent instead of its world position.
            panel.transform.SetParent(_contentParent.transform, false);
            panel.SetIcons(descriptor.Icon, descriptor.ActiveIcon);
            panel.SetPresetId(id);
            panel.SetContent();
            panel.ToggleActivePreset((_preset.Id == id));
            panel.OnDifficultySwitch += PanelOnDifficultySwitch;
            _panels.Add(panel);
        }

        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                panel.OnDifficultySwitch -= PanelOnDifficultySwitch;
                _difficultyPanelPool.Put(panel.gameObject, true);
            }
            _panels.Clear();
        }

        private void PanelOnDifficultySwitch(string id)
        {
            // Every panel is updated, so only the panel whose id was switched to shows as active.
            // For example, switching to "hard" turns "hard" on and turns every other panel off.
            foreach (var panel in _panels)
            {
                panel.ToggleActivePreset(panel.PresetId == id);
            }
            _preset = Data.DifficultyPresets[id];
            _preset.Id = id;
        }

        private void BackBtnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<ManageSavesScreen>().HideAll().Show(true).Fallback<MainMenuScreen>();
        }

        private void CustomizeBtnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<CustomDifficultyScreen>().Invoke(v =>
            {
                v.Configure(_slotId);
            }).HideAll().Show(true);
        }

        private void StartBtnOnClick(CommonButton obj, int clickCount)
        {
            OnNewGameStart.Invoke(_slotId, _preset);
        }
    }
}
