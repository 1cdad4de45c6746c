/*
 * Edits one PresetRule of a generation plan. Initialize binds the rule and fills the type
 * dropdown; after that, the controls write type, count and preset ids straight into that rule
 * object. Actions that affect the whole list (remove, clone, move and drop editing) are raised as
 * events for the owning screen. RefreshButtons shows only the controls the current rule type uses,
 * and RefreshPresetIcons rebuilds one removable icon per preset id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class PresetRulePanel : MonoBehaviour
    {
        [SerializeField] private Dropdown _ruleTypeDropdown;
        [SerializeField] private Button _addPresetButton;
        [SerializeField] private Button _removeRuleButton;
        [SerializeField] private Button _moveUpButton;
        [SerializeField] private Button _moveDownButton;
        [SerializeField] private Button _cloneButton;
        [SerializeField] private Button _editDropButton;
        [SerializeField] private InputField _countInputField;
        [SerializeField] private PresetWithRulesIcon _presetIconPrefab;
        [SerializeField] private Transform _presetIconsParent;

        public PresetRule PresetRule { get; private set; }
        /// <summary>
        /// Events start as empty lambdas, so they can be raised without a null check.
        /// </summary>
        public event Action DataChanged = () => { };
        public event Action<PresetRulePanel> OnRemovePanel = a => { };
        public event Action<PresetRulePanel> OnClonePanel = a => { };
        public event Action<PresetRulePanel> OnEditDropPanel = a => { };
        public event Action<PresetRulePanel, int> OnChangePanelOrder = (a, b) => { };

        /// <summary>
        /// Holds one icon per entry of PresetRule.PresetBinaryIds, in the same order.
        /// </summary>
        private List<PresetWithRulesIcon> _presetIcons = new List<PresetWithRulesIcon>();
        private PresetLoader _presetLoader;

        /// <summary>
        /// Must run before the panel is used, because every handler reads PresetRule and
        /// RefreshPresetIcons needs _presetLoader.
        /// </summary>
        public void Initialize(PresetLoader presetLoader, PresetRule presetRule)
        {
            _presetLoader = presetLoader;
            PresetRule = presetRule;
            
            _ruleTypeDropdown.ClearOptions();
            var options = new List<Dropdown.OptionData>();
            foreach (var ruleType in (PresetRuleType[])Enum.GetValues(typeof(PresetRuleType)))
            {
                // StaticLocation is left out of the dropdown and cannot be chosen here; the screen
                // sets it in RefreshStaticLocationPlan.
                if (ruleType == PresetRuleType.StaticLocation) continue;
                options.Add(new Dropdown.OptionData(ruleType.ToString()));
            }
            _ruleTypeDropdown.AddOptions(options);
            _ruleTypeDropdown.value = (int)PresetRule.RuleType;
            // Called directly because Initialize runs right after Instantiate, before Start has
            // attached the dropdown listener. This syncs RuleType and the buttons and raises
            // DataChanged.
            OnRuleTypeDropdownValueChanged((int)PresetRule.RuleType);
            
            RefreshButtons();
            RefreshPresetIcons();
        }

        private void Start()
        {
            _removeRuleButton.onClick.AddListener(OnRemoveRuleButtonClicked);
            _ruleTypeDropdown.onValueChanged.AddListener(OnRuleTypeDropdownValueChanged);
            _addPresetButton.onClick.AddListener(OnAddPresetButtonClicked);
            _moveUpButton.onClick.AddListener(OnMoveUpButtonClicked);
            _moveDownButton.onClick.AddListener(OnMoveDownButtonClicked);
            _cloneButton.onClick.AddListener(OnCloneButtonClicked);
            _editDropButton.onClick.AddListener(OnEditDropButtonClicked);
            _countInputField.onValueChanged.AddListener(OnCountInputFieldValueChanged);
        }

        private void OnCountInputFieldValueChanged(string arg0)
        {
            // Text that is not a whole number makes Convert.ToInt32 throw before Count or
            // DataChanged is touched.
            PresetRule.Count = Convert.ToInt32(arg0);
            DataChanged();
        }

        private void OnAddPresetButtonClicked()
        {
            // StaticLocation rules browse locations and every other type browses rooms. The ids
            // already in the rule are copied and passed to the grid screen.
            var filter = PresetRule.RuleType == PresetRuleType.StaticLocation ? PresetGridRoomTypeFilter.Locations : PresetGridRoomTypeFilter.Rooms;
            var dontShow = new List<int>();
            foreach (var id in PresetRule.PresetBinaryIds)
            {
                dontShow.Add(id);
            }
            // The callback runs when a preset is picked; it appends the preset's id and redraws
            // the icons and buttons.
            SingletonMonoBehaviour<GameEditorUI>.Instance.PresetsGridScreen.Show(filter, dontShow, false, (binaryId, pType) =>
            {
                PresetRule.PresetBinaryIds.Add(binaryId);
                RefreshPresetIcons();
                RefreshButtons();
                DataChanged();
            });
        }

        private void OnRuleTypeDropdownValueChanged(int arg0)
        {
            // The dropdown index is cast straight to PresetRuleType.
            PresetRule.RuleType = (PresetRuleType)arg0;
            RefreshButtons();
            DataChanged();
        }

        private void OnRemoveRuleButtonClicked()
        {
            OnRemovePanel(this);
        }

        private void OnMoveUpButtonClicked()
        {
            // +1 means up and -1 means down; the screen moves the rule toward the start of the
            // list for positive values.
            OnChangePanelOrder(this, 1);
        }
                
        private void OnMoveDownButtonClicked()
        {
            OnChangePanelOrder(this, -1);
        }

        private void OnCloneButtonClicked()
        {
            OnClonePanel(this);
        }
        
        private void OnEditDropButtonClicked()
        {
            OnEditDropPanel(this);
        }
        
        /// <summary>
        /// Destroys and recreates every icon from PresetBinaryIds, loading each header through
        /// _presetLoader.
        /// </summary>
        private void RefreshPresetIcons()
        {
            foreach (var presetIcon in _presetIcons)
            {
                presetIcon.OnRemovePreset -= PresetIconOnRemovePreset;
                Destroy(presetIcon.gameObject);
            }
            _presetIcons.Clear();
            
            foreach (var binaryId in PresetRule.PresetBinaryIds)
            {
                var header = _presetLoader.LoadSpecificPreset(binaryId);
                var newIconGo = Instantiate(_presetIconPrefab);
                var newIcon = newIconGo.GetComponent<PresetWithRulesIcon>();
                newIcon.transform.SetParent(_presetIconsParent, false);
                newIcon.Initialize(header);
                newIcon.OnRemovePreset += PresetIconOnRemovePreset;
                _presetIcons.Add(newIcon);
            }
        }

        /// <summary>
        /// Hides the add, drop and count controls, then each of three switches turns one control
        /// back on for its listed types, and a type may match several. Example: PresetCorridors
        /// shows all three, RoomsGroup shows add and count, and LongPasses shows only count. A type
        /// in no list, such as StaticLocation, shows none.
        /// </summary>
        private void RefreshButtons()
        {
            _addPresetButton.gameObject.SetActive(false);
            _editDropButton.gameObject.SetActive(false);
            _countInputField.gameObject.SetActive(false);
            
            switch (PresetRule.RuleType)
            {
                case PresetRuleType.Cluster:
                case PresetRuleType.ClusterCorridor:
                case PresetRuleType.Lifts:
                case PresetRuleType.PresetCorridors:
                case PresetRuleType.RoomsGroup:
                case PresetRuleType.Spaceships:
                case PresetRuleType.ObjectiveRooms:
                case PresetRuleType.AdditionalRooms:
                    _addPresetButton.gameObject.SetActive(true);
                    break;
            }

            switch (PresetRule.RuleType)
            {
                case PresetRuleType.Cluster:
                case PresetRuleType.ClusterCorridor:
                case PresetRuleType.PresetCorridors:
                    _editDropButton.gameObject.SetActive(true);
                    break;
            }

            switch (PresetRule.RuleType)
            {
                case PresetRuleType.PresetCorridors:
                case PresetRuleType.RoomsGroup:
                case PresetRuleType.LongPasses:
                case PresetRuleType.ShortPasses:
                case PresetRuleType.AdditionalDoors:
                case PresetRuleType.AdditionalRooms:
                    _countInputField.gameObject.SetActive(true);
                    // Setting text raises onValueChanged once Start has attached the listener, and
                    // that handler parses the same number back into Count.
                    _countInputField.text = PresetRule.Count.ToString();
                    break;
            }
        }

        /// <summary>
        /// Removes the icon's preset id from the rule, then rebuilds the icons and buttons from the
        /// updated rule.
        /// </summary>
        private void PresetIconOnRemovePreset(PresetWithRulesIcon obj)
        {
            PresetRule.RemovePreset(obj.Header.binaryId);
            RefreshPresetIcons();
            RefreshButtons();
            DataChanged();
        }
    }
}
