/*
 * Binds the General settings page's controls to GameSettings and Localization. Listeners are
 * attached in Start; each handler calls RaiseSettingsChanged and writes one GameSettings value,
 * except the language handler, which switches Localization without raising it. Show loads every
 * control from the current settings, and ResetToDefault sets the controls to fixed values so that
 * their listeners write the defaults. Both dropdowns are rebuilt from scratch after a change, so
 * their labels follow the current language and value, and Update adjusts the fonts of the open
 * language list every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MELLAFEN
{
    public class GeneralPage : GameSettingsPage
    {
        /// <summary>
        /// Caption showing the selected language; its font is refreshed for the current language
        /// after every rebuild.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _langCurrentLabel;
        [SerializeField] private TextMeshProUGUI _creatureAnimSpeedCurrentLabel;
        [SerializeField] private TMP_Dropdown _langDropdown;
        [SerializeField] private TMP_Dropdown _creatureAnimSpeedDropdown;
        [SerializeField] private Toggle _skipArrivalCutsceneToggle;
        [SerializeField] private Toggle _tutorialHintsToggle;
        [SerializeField] private Toggle _showSkinToggle;
        [SerializeField] private Toggle _fastTradeToggle;
        [SerializeField] private Toggle _monsterNotifyIconsToggle;
        [SerializeField] private Toggle _showCompactedCombatLogToggle;
        [SerializeField] private Slider _combatLogMaxSizeSlider;
        [SerializeField] private GameObject _showSkinBlock;
        /// <summary>
        /// Flag images for the language list, picked by fixed indexes in InitLangsDropdown, so the
        /// array needs at least eleven entries.
        /// </summary>
        [SerializeField] private Sprite[] _langSprites;

        /// <summary>
        /// Listeners are attached here rather than in Show, so each is added once.
        /// </summary>
        private void Start()
        {
            _langDropdown.onValueChanged.AddListener(OnLanguageDropdownChanged);
            _creatureAnimSpeedDropdown.onValueChanged.AddListener(OnCreatureAnimSpeedDropdownChanged);
            _skipArrivalCutsceneToggle.onValueChanged.AddListener(OnSkipArrivalCutsceneToggleChanged);
            _tutorialHintsToggle.onValueChanged.AddListener(OnTutorialHintsToggleChanged);
            _showSkinToggle.onValueChanged.AddListener(OnShowSkinToggleChanged);
            _fastTradeToggle.onValueChanged.AddListener(OnFastTradeToggleChanged);
            _monsterNotifyIconsToggle.onValueChanged.AddListener(OnMonsterNotifyIconsToggleChanged);
            _showCompactedCombatLogToggle.onValueChanged.AddListener(OnShowCompactedCombatLogToggleChanged);
            _combatLogMaxSizeSlider.onValueChanged.AddListener(OnCombatLogMaxSizeSliderValueChanged);
        }

        public override void Show()
        {
            // Returning early when already active keeps a repeated Show from rebuilding the
            // dropdowns and rewriting the controls.
            if (gameObject.activeSelf)
            {
                return;
            }

            base.Show();
            
            InitLangsDropdown();
            InitCreatureAnimDropdown();

            // Assigning isOn fires a toggle's listener when the value differs, so these lines can
            // call RaiseSettingsChanged and write the same value back.
            _skipArrivalCutsceneToggle.isOn = GameSettings.Instance.SkipArrivalCutscenes;
            _tutorialHintsToggle.isOn = GameSettings.Instance.TutorialHints;
            _showSkinToggle.isOn = GameSettings.Instance.ShowSupporterPackSkin;
            _fastTradeToggle.isOn = GameSettings.Instance.FastTrade;
            _monsterNotifyIconsToggle.isOn = GameSettings.Instance.MonstersNotifyIcons;
            _showCompactedCombatLogToggle.isOn = GameSettings.Instance.ShowCompactedCombatLog;
            // The skin block is shown only when SteamWrapper.SUPPORTER_PACK_AVAILABLE is true, but
            // the toggle is loaded either way.
            _showSkinBlock.SetActive(SteamWrapper.SUPPORTER_PACK_AVAILABLE);

            // Moving the slider to maxValue and then minValue without notifying leaves it at
            // minValue, so the following assignment usually differs from the current value and
            // fires the listener; the assigned value is clamped to the slider range.
            _combatLogMaxSizeSlider.SetValueWithoutNotify(_combatLogMaxSizeSlider.maxValue);
            _combatLogMaxSizeSlider.SetValueWithoutNotify(_combatLogMaxSizeSlider.minValue);
            _combatLogMaxSizeSlider.value = GameSettings.Instance.CombatLogMaxSize;
            // Also called directly, so CombatLogMaxSize receives the rounded slider value even
            // when the stored value equals minValue and the assignment fired nothing.
            OnCombatLogMaxSizeSliderValueChanged(_combatLogMaxSizeSlider.value);
            RefreshNavigationTransitions();
        }

        public override void ResetToDefault()
        {
            // Setting each control fires its listener when the value changes, and that listener
            // writes the default into GameSettings; the language is left as it is.
            _skipArrivalCutsceneToggle.isOn = false;
            _tutorialHintsToggle.isOn = true;
            _showSkinToggle.isOn = true;
            _fastTradeToggle.isOn = false;
            _monsterNotifyIconsToggle.isOn = true;
            _showCompactedCombatLogToggle.isOn = true;
            // The slider clamps this to its range before the listener rounds and stores it.
            _combatLogMaxSizeSlider.value = 100f;
            
            // The speed is written to GameSettings directly and the dropdown is then rebuilt; the
            // rebuild sets its value without notifying, so OnCreatureAnimSpeedDropdownChanged does
            // not run.
            GameSettings.Instance.CreatureAnimationSpeed = CreatureAnimationSpeed.X1;
            InitCreatureAnimDropdown();
        }

        private void OnLanguageDropdownChanged(int arg0)
        {
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            // The dropdown index is taken as the Lang value, so the order of entries in
            // InitLangsDropdown must follow the numeric order of Localization.Lang.
            var targetLang = (Localization.Lang)(byte)arg0;
            Localization.Instance.ChangeLang(targetLang);
            // Rebuilding fetches the labels again and resets the caption font after the language
            // switch.
            InitLangsDropdown();
        }

        private void OnCreatureAnimSpeedDropdownChanged(int value)
        {
            RaiseSettingsChanged();
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            // The index is cast straight to CreatureAnimationSpeed, and InitCreatureAnimDropdown
            // selects by the same cast, so the four options must line up with the enum values.
            GameSettings.Instance.CreatureAnimationSpeed = (CreatureAnimationSpeed)value;
            // Rebuilding selects the stored speed without notifying, so this handler is not
            // re-entered.
            InitCreatureAnimDropdown();
        }

        private void OnSkipArrivalCutsceneToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.SkipArrivalCutscenes = value;
        }

        private void OnTutorialHintsToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.TutorialHints = value;
        }

        private void OnShowSkinToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.ShowSupporterPackSkin = value;
        }

        private void OnFastTradeToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.FastTrade = value;
        }

        private void OnMonsterNotifyIconsToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.MonstersNotifyIcons = value;
        }

        private void OnShowCompactedCombatLogToggleChanged(bool value)
        {
            RaiseSettingsChanged();
            GameSettings.Instance.ShowCompactedCombatLog = value;
        }

        private void OnCombatLogMaxSizeSliderValueChanged(float newSize)
        {
            RaiseSettingsChanged();
            // Rounded to a whole count; for example, 73.6 is stored as 74.
            GameSettings.Instance.CombatLogMaxSize = Mathf.RoundToInt(newSize);
        }

        private void InitLangsDropdown()
        {
            var list = new List<TMP_Dropdown.OptionData>();
            // Each label is fetched for its own language, and each flag is picked by a fixed index
            // into _langSprites that does not follow list position.
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.EnglishUS), _langSprites[0]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Russian), _langSprites[5]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.German), _langSprites[7]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.French), _langSprites[2]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Spanish), _langSprites[3]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Polish), _langSprites[1]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Turkish), _langSprites[6]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.BrazilianPortugal), _langSprites[4]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Korean), _langSprites[10]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.Japanese), _langSprites[9]));
            list.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.lang", Localization.Lang.ChineseSimp), _langSprites[8]));
            
            _langDropdown.ClearOptions();
            _langDropdown.AddOptions(list);
            // Selects by the numeric Lang value without notifying, so rebuilding never triggers
            // OnLanguageDropdownChanged.
            _langDropdown.SetValueWithoutNotify((int)Localization.Instance.CurrentLang);
            Localization.ActualizeFontAndSize(_langCurrentLabel);
        }

        private void InitCreatureAnimDropdown()
        {
            // Four fixed labels that are not localized.
            var list = new List<TMP_Dropdown.OptionData>();
            list.Add(new TMP_Dropdown.OptionData("x1"));
            list.Add(new TMP_Dropdown.OptionData("x2"));
            list.Add(new TMP_Dropdown.OptionData("x4"));
            list.Add(new TMP_Dropdown.OptionData("x8"));
            
            _creatureAnimSpeedDropdown.ClearOptions();
            _creatureAnimSpeedDropdown.AddOptions(list);
            _creatureAnimSpeedDropdown.SetValueWithoutNotify((int)GameSettings.Instance.CreatureAnimationSpeed);
            Localization.ActualizeFontAndSize(_creatureAnimSpeedCurrentLabel);
        }

        private void Update()
        {
            // Font fixing runs every frame, but only while the language list is open.
            if (!_langDropdown.IsExpanded)
            {
                return;
            }

            // Collects the labels under the dropdown's sixth child, and label i gets the font and
            // size for Lang value i, matching the order used in InitLangsDropdown.
            var _dropdownLabels = _langDropdown.transform.GetChild(5).GetComponentsInChildren<TextMeshProUGUI>();
            for (int i = 0; i < _dropdownLabels.Length; i++)
            {
                Localization.Lang lang = (Localization.Lang)i;
                Localization.ActualizeFontAndSize(_dropdownLabels[i], lang);
            }
        }
    }
}
