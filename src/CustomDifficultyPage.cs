/*
 * Holds one tab of the custom difficulty editor, laying out toggle, slider and dropdown controls
 * for setting records. The controls come from three pools and are parented under one container.
 * Each control's value is read by reflection from the preset property whose name equals the
 * setting id, and user edits are passed up through OnSettingsChanged as that id plus the new
 * value. Controls are named after their setting id, so UpdateElement can find and refresh them or
 * add them when absent. RefreshNavigationTransitions links the controls into an up/down chain in
 * the order they were added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class CustomDifficultyPage : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event Action<string, object> OnSettingsChanged = (_, _) => { };

        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private Transform _propsParent;
        [SerializeField]
        private Pool _togglePool;
        [SerializeField]
        private Pool _sliderPool;
        [SerializeField]
        private Pool _dropdownPool;

        /// <summary>
        /// Navigable parts of the controls in the order they were added; this order defines the
        /// up/down chain.
        /// </summary>
        private List<Navigable> _navigables = new List<Navigable>();
        /// <summary>
        /// Shared buffer of localized dropdown labels, refilled for each dropdown that is added.
        /// </summary>
        private List<string> _localizedOptions = new List<string>();

        private Image _pageButtonBorder;

        /// <summary>
        /// Must be called before Show or Hide, since both set this border's enabled state.
        /// </summary>
        public void SetButtonBorder(Image img)
        {
            _pageButtonBorder = img;
        }
        
        /// <summary>
        /// Returns early when already active, so the scroll position is reset to the top only on a
        /// real transition from hidden to shown.
        /// </summary>
        public void Show()
        {
            if (gameObject.activeSelf)
            {
                return;
            }
            
            gameObject.SetActive(true);
            _pageButtonBorder.enabled = true;
            _scrollRect.normalizedPosition = Vector2.up;
        }

        /// <summary>
        /// The early return keeps an already hidden page from clearing its controls a second time.
        /// </summary>
        public void Hide()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            
            gameObject.SetActive(false);
            ClearElements();
            _pageButtonBorder.enabled = false;
        }

        /// <summary>
        /// Setting types other than the four listed strings are ignored and add no control; both
        /// slider types share one path, and AddSlider tells them apart.
        /// </summary>
        public void AddElement(DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            switch (setting.Type)
            {
                case "toggle":
                    AddToggle(setting, preset);
                    break;
                case "sliderInt":
                case "sliderFloat":
                    AddSlider(setting, preset);
                    break;
                case "dropdown":
                    AddDropdown(setting, preset);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the chain from scratch, clearing first so repeated calls do not stack links.
        /// With controls A, B and C, A gets only Down to B, B gets both directions, and C gets only
        /// Up to B.
        /// </summary>
        public void RefreshNavigationTransitions()
        {
            for (int i = 0; i < _navigables.Count; ++i)
            {
                _navigables[i].ClearCustomTransitions();

                if (i < _navigables.Count - 1)
                {
                    _navigables[i].AddCustomTransition(Direction.Down, _navigables[i + 1]);
                }

                if (i > 0)
                {
                    _navigables[i].AddCustomTransition(Direction.Up, _navigables[i - 1]);
                }
            }
        }

        /// <summary>
        /// Looks for a child of the container named after the setting id; when none exists the
        /// control is created instead, so this also fills an empty page.
        /// </summary>
        public void UpdateElement(DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            var existingElement = _propsParent.Find(setting.Id);
            if (existingElement == null)
            {
                AddElement(setting, preset);
                return;
            }

            switch (setting.Type)
            {
                case "toggle":
                    UpdateToggle(existingElement, setting, preset);
                    break;
                case "sliderInt":
                case "sliderFloat":
                    UpdateSlider(existingElement, setting, preset);
                    break;
                case "dropdown":
                    UpdateDropdown(existingElement, setting, preset);
                    break;
            }
        }

        private void AddToggle(DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            var element = _togglePool.Take().GetComponent<QToggle>();
            // Naming the pooled object after the id is what lets UpdateElement find it later.
            element.name = setting.Id;
            element.Initialize($"ui.difficulty.{setting.Id}", GetDefaultToggleValue(preset, setting.Id));
            element.transform.SetParent(_propsParent, false);
            // The lambda captures this setting's id, so each control reports changes under its own
            // id.
            element.OnToggleChanged += value => OnSettingChanged(setting.Id, value);
            _navigables.Add(element.Navigable);
        }

        private void AddSlider(DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            // Only the exact type string sliderInt makes the slider integral; sliderFloat gives a
            // float slider.
            var isInt = setting.Type == "sliderInt";
            var element = _sliderPool.Take().GetComponent<QSlider>();
            element.name = setting.Id;
            element.Initialize($"ui.difficulty.{setting.Id}", setting.MinValue, setting.MaxValue, GetDefaultSliderValue(preset, setting.Id), isInt);
            element.transform.SetParent(_propsParent, false);
            element.OnSliderChanged += value => OnSettingChanged(setting.Id, value);
            _navigables.Add(element.Navigable);
        }

        private void AddDropdown(DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            // The option buffer must be rebuilt before Initialize receives it. Each label key is
            // ui.difficulty.<id>.<option>, kept in record order so the dropdown index matches the
            // option position.
            RefillTheLocalizedOptions(setting.Options, setting.Id);
            var element = _dropdownPool.Take().GetComponent<QDropdown>();
            element.name = setting.Id;
            element.Initialize($"ui.difficulty.{setting.Id}", _localizedOptions, GetDefaultDropdownValue(preset, setting.Id));
            element.transform.SetParent(_propsParent, false);
            element.OnDropdownChanged += value => OnSettingChanged(setting.Id, value);
            _navigables.Add(element.Navigable);
        }

        /// <summary>
        /// Update methods only push the preset's value into an existing control; if the found child
        /// lacks the expected component, nothing happens.
        /// </summary>
        private void UpdateToggle(Transform existingElement, DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            var toggle = existingElement.GetComponent<QToggle>();
            if (toggle != null)
            {
                toggle.SetValue(GetDefaultToggleValue(preset, setting.Id));
            }
        }

        private void UpdateSlider(Transform existingElement, DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            var slider = existingElement.GetComponent<QSlider>();
            if (slider != null)
            {
                slider.SetValue(GetDefaultSliderValue(preset, setting.Id));
            }
        }

        private void UpdateDropdown(Transform existingElement, DifficultySettingsRecord setting, DifficultyPreset preset)
        {
            var dropdown = existingElement.GetComponent<QDropdown>();
            if (dropdown != null)
            {
                dropdown.SetValue(GetDefaultDropdownValue(preset, setting.Id));
            }
        }

        /// <summary>
        /// Reads the preset property named exactly as the setting id; a missing property throws
        /// InvalidOperationException.
        /// </summary>
        private bool GetDefaultToggleValue(DifficultyPreset preset, string settingId)
        {
            var propInfo = preset.GetType().GetProperty(settingId);
            if (propInfo == null)
            {
                throw new InvalidOperationException($"Property '{settingId}' does not exist on '{preset.GetType().Name}'.");
            }

            return (bool)propInfo.GetValue(preset);
        }

        /// <summary>
        /// The unboxing cast needs a float property: a boxed int read here, for example, throws
        /// InvalidCastException.
        /// </summary>
        private float GetDefaultSliderValue(DifficultyPreset preset, string settingId)
        {
            var propInfo = preset.GetType().GetProperty(settingId);
            if (propInfo == null)
            {
                throw new InvalidOperationException($"Property '{settingId}' does not exist on '{preset.GetType().Name}'.");
            }

            return (float)propInfo.GetValue(preset);
        }

        /// <summary>
        /// Dropdown settings are stored as an int index into the option list.
        /// </summary>
        private int GetDefaultDropdownValue(DifficultyPreset preset, string settingId)
        {
            var propInfo = preset.GetType().GetProperty(settingId);
            if (propInfo == null)
            {
                throw new InvalidOperationException($"Property '{settingId}' does not exist on '{preset.GetType().Name}'.");
            }

            return (int)propInfo.GetValue(preset);
        }

        private void OnSettingChanged(string settingId, object value)
        {
            OnSettingsChanged(settingId, value);
        }

        /// <summary>
        /// Returns each child that carries a control to its matching pool, checking toggle, then
        /// slider, then dropdown. Children with none of these stay in place, and the navigation
        /// list is emptied afterwards.
        /// </summary>
        private void ClearElements()
        {
            foreach (Transform child in transform)
            {
                if (child.GetComponent<QToggle>() != null)
                {
                    _togglePool.Put(child.gameObject, true);
                    continue;
                }

                if (child.GetComponent<QSlider>() != null)
                {
                    _sliderPool.Put(child.gameObject, true);
                    continue;
                }

                if (child.GetComponent<QDropdown>() != null)
                {
                    _dropdownPool.Put(child.gameObject, true);
                    continue;
                }
            }
            _navigables.Clear();
        }

        private void RefillTheLocalizedOptions(List<string> options, string id)
        {
            _localizedOptions.Clear();

            foreach (var option in options)
            {
                _localizedOptions.Add(Localization.Get($"ui.difficulty.{id}.{option}"));
            }
        }
    }
}
