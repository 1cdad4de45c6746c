/*
 * Binds the interface section of the settings screen to the GameSettings singleton. Start attaches
 * one listener per toggle and dropdown. Each toggle listener calls RaiseSettingsChanged and then
 * writes its value to GameSettings. Each dropdown listener plays a click sound, stores the chosen
 * entry and rebuilds its dropdown. Show copies the stored settings into the controls, and
 * ResetToDefault applies defaults: toggles go through their listeners, while dropdown values are
 * written straight into GameSettings. The three Init methods rebuild option lists and select the
 * stored value without notifying, so they can run from inside the listeners without looping.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class InterfacePage : GameSettingsPage
    {
        [SerializeField]
        private Toggle _fastTossToggle;
        [SerializeField]
        private TextMeshProUGUI _dateFormatCurrentLabel;
        [SerializeField]
        private TextMeshProUGUI _timeFormatCurrentLabel;
        [SerializeField]
        private TMP_Dropdown _dateFormatDropdown;
        [SerializeField]
        private TMP_Dropdown _timeFormatDropdown;
        [SerializeField]
        private TMP_Dropdown _mobHealthDropdown;
        [SerializeField]
        private Toggle _showHintsOnMapToggle;
        [SerializeField]
        private Toggle _largeTextToggle;
        [SerializeField]
        private Toggle _showTextInstantToggle;
        [SerializeField]
        private Toggle _enchantedTooltipToggle;
        [SerializeField]
        private Toggle _mobHudFlyingTextToggle;
        [SerializeField]
        private Toggle _showHitChancesToggle;

        /// <summary>
        /// Listeners are attached once for the component's lifetime. Show and ResetToDefault rely
        /// on them, because setting a Toggle's isOn to a different value invokes onValueChanged.
        /// </summary>
        private void Start()
        {
            _largeTextToggle.onValueChanged.AddListener(OnLargeTextToggleChanged);
            _showHintsOnMapToggle.onValueChanged.AddListener(OnShowHintsOnMapToggleChanged);
            _showTextInstantToggle.onValueChanged.AddListener(OnShowTextInstantToggleChanged);
            _enchantedTooltipToggle.onValueChanged.AddListener(OnEnchantedTooltipToggleChanged);
            _dateFormatDropdown.onValueChanged.AddListener(OnDateFormatDropdownChanged);
            _timeFormatDropdown.onValueChanged.AddListener(OnTimeFormatDropdownChanged);
            _mobHealthDropdown.onValueChanged.AddListener(OnMobHealthDropdownChanged);
            _fastTossToggle.onValueChanged.AddListener(OnFastTossToggleChanged);
            _mobHudFlyingTextToggle.onValueChanged.AddListener(OnMobHudFlyingTextToggleChanged);
            _showHitChancesToggle.onValueChanged.AddListener(OnShowHitChancesToggleChanged);
        }

        public override void Show()
        {
            // Returns early when the page is already active, so a repeated Show neither rebuilds
            // the dropdowns nor overwrites the controls.
            if (gameObject.activeSelf)
            {
                return;
            }

            base.Show();

            // Dropdowns are rebuilt on each opening, so their localized texts and their selected
            // entries follow the current GameSettings values.
            InitDateFormatDropdown();
            InitTimeFormatDropdown();
            InitMobHealthDropdown();

            // The instant-text toggle reads and writes AnimatedText, and
            // OnShowTextInstantToggleChanged stores the inverse of the toggle value.
            _largeTextToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.LargeText;
            _showHintsOnMapToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap;
            _showTextInstantToggle.isOn = !SingletonMonoBehaviour<GameSettings>.Instance.AnimatedText;
            _enchantedTooltipToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip;
            _fastTossToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.FastToss;
            _mobHudFlyingTextToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.MobHudFlyingText;
            _showHitChancesToggle.isOn = SingletonMonoBehaviour<GameSettings>.Instance.ShowHitChances;
            RefreshNavigationTransitions();
        }      

        /// <summary>
        /// Toggle defaults reach GameSettings through the toggle listeners, which run only for
        /// toggles whose value actually changes. The three dropdown settings have no such path, so
        /// they are written directly and the dropdowns are rebuilt to show them.
        /// </summary>
        public override void ResetToDefault()
        {
            _largeTextToggle.isOn = false;
            _showHintsOnMapToggle.isOn = true;
            // Through the inverted listener, false here leaves AnimatedText set to true.
            _showTextInstantToggle.isOn = false;
            _enchantedTooltipToggle.isOn = true;
            _fastTossToggle.isOn = false;
            _mobHudFlyingTextToggle.isOn = true;
            _showHitChancesToggle.isOn = true;
            SingletonMonoBehaviour<GameSettings>.Instance.DateFormat = SingletonMonoBehaviour<GameSettings>.Instance.DefaultDateFormat;
            SingletonMonoBehaviour<GameSettings>.Instance.TimeFormat = TimeFormatType.Hours24;
            SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth = CreatureHealthBarHint.GameSetting.On;

            InitDateFormatDropdown();
            InitTimeFormatDropdown();
            InitMobHealthDropdown();
        }

        /// <summary>
        /// arg0 is the option index. InitDateFormatDropdown builds the options in DateFormats
        /// order, so the index maps straight back to the format string. The rebuild afterwards uses
        /// SetValueWithoutNotify and does not re-enter this handler.
        /// </summary>
        private void OnDateFormatDropdownChanged(int arg0)
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            SingletonMonoBehaviour<GameSettings>.Instance.DateFormat = Data.Global.DateFormats[arg0];
            InitDateFormatDropdown();
        }

        private void OnTimeFormatDropdownChanged(int arg0)
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            // The cast relies on TimeFormatType's integer values matching the option order built
            // in InitTimeFormatDropdown: 0 for the 24-hour entry and 1 for the 12-hour entry.
            SingletonMonoBehaviour<GameSettings>.Instance.TimeFormat = (TimeFormatType) arg0;
            InitTimeFormatDropdown();
        }

        private void OnMobHealthDropdownChanged(int arg0)
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            // The cast relies on GameSetting's integer values following the option order in
            // InitMobHealthDropdown: 0 Off, 1 On, 2 ShowOnFocus.
            SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth = (CreatureHealthBarHint.GameSetting) arg0;
            InitMobHealthDropdown();
        }

        private void OnLargeTextToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.LargeText = arg0;
        }

        private void OnShowHintsOnMapToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.ShowHintsOnMap = arg0;
        }

        private void OnShowTextInstantToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.AnimatedText = !arg0;
        }

        private void OnEnchantedTooltipToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.EnchantedTooltip = arg0;
        }

        private void OnFastTossToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.FastToss = arg0;
        }

        private void OnMobHudFlyingTextToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.MobHudFlyingText = arg0;
        }

        private void OnShowHitChancesToggleChanged(bool arg0)
        {
            RaiseSettingsChanged();
            SingletonMonoBehaviour<GameSettings>.Instance.ShowHitChances = arg0;
        }

        private void InitDateFormatDropdown()
        {
            var dateFormatDropdownItemList = new List<TMP_Dropdown.OptionData>();

            foreach (var dateFormat in Data.Global.DateFormats)
            {
                // Labels are upper-cased with the invariant culture, so they look the same in
                // every locale; a format such as dd.mm.yyyy is listed as DD.MM.YYYY.
                dateFormatDropdownItemList.Add(new TMP_Dropdown.OptionData(dateFormat.ToUpper(CultureInfo.InvariantCulture)));
            }

            // IndexOf returns -1 when the stored format is not in DateFormats, and that -1 is
            // passed on to SetValueWithoutNotify.
            var currentDateIndex = Data.Global.DateFormats.IndexOf(SingletonMonoBehaviour<GameSettings>.Instance.DateFormat);

            // Options are replaced before the selection is set, so the index applies to the
            // freshly built list.
            _dateFormatDropdown.ClearOptions();
            _dateFormatDropdown.AddOptions(dateFormatDropdownItemList);
            _dateFormatDropdown.SetValueWithoutNotify(currentDateIndex);
            // Refreshes the caption label's font and size through Localization after its text
            // changes.
            Localization.ActualizeFontAndSize(_dateFormatCurrentLabel);
        }

        private void InitTimeFormatDropdown()
        {
            var timeFormatDropdownItemList = new List<TMP_Dropdown.OptionData>();

            // This option order defines the index that OnTimeFormatDropdownChanged casts and that
            // the cast below reads back.
            timeFormatDropdownItemList.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.24hourDescription")));
            timeFormatDropdownItemList.Add(new TMP_Dropdown.OptionData(Localization.Get("ui.settings.12hourDescription")));

            _timeFormatDropdown.ClearOptions();
            _timeFormatDropdown.AddOptions(timeFormatDropdownItemList);
            _timeFormatDropdown.SetValueWithoutNotify((int) SingletonMonoBehaviour<GameSettings>.Instance.TimeFormat);
            Localization.ActualizeFontAndSize(_timeFormatCurrentLabel);
        }

        private void InitMobHealthDropdown()
        {
            // Entry order matters, because entries are matched to
            // CreatureHealthBarHint.GameSetting by index in both directions.
            var mobHealthDropdownItemList = new List<TMP_Dropdown.OptionData>()
            {
                new(Localization.Get("ui.settings.MobHealthOff")),
                new(Localization.Get("ui.settings.MobHealthOn")),
                new(Localization.Get("ui.settings.MobHealthShowOnFocus")),
            };

            _mobHealthDropdown.ClearOptions();
            _mobHealthDropdown.AddOptions(mobHealthDropdownItemList);
            _mobHealthDropdown.SetValueWithoutNotify((int) SingletonMonoBehaviour<GameSettings>.Instance.MobHudHealth);
            Localization.ActualizeFontAndSize(_timeFormatCurrentLabel);
        }
    }
}
