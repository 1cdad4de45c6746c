/*
 * Shows a modal panel for editing the current preset's generation metadata and type. Show copies
 * the values into the inputs and disables the free camera. Save writes the inputs back, calls
 * PresetManager.SavePreset and hides the panel, while Cancel only hides it. Hiding fires
 * OnDisable, which turns the camera back on, and Initialize must run before a save.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace

namespace MELLAFEN
{
    public class PresetPropertiesPanel : MonoBehaviour
    {
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private InputField _itemsInputField;
        [SerializeField] private InputField _monstersInputField;
        [SerializeField] private InputField _specialItemsTableIdsInputField;
        [SerializeField] private InputField _specialItemsCountInputField;
        [SerializeField] private InputField _specialMobsTableIdsInputField;
        [SerializeField] private InputField _specialMobsCountInputField;
        [SerializeField] private InputField _presetWeightInputField;
        [SerializeField] private Toggle _spawnUniqueToggle;
        [SerializeField] private FreeViewCameraMover _freeViewCameraMover;
        [SerializeField] private Dropdown _presetTypeDropdown;

        private PresetManager _presetManager;
        private CurrentPreset _currentPreset;

        public void Initialize(PresetManager presetManager)
        {
            this._presetManager = presetManager;
        }

        /// <summary>
        /// Keeps the CurrentPreset for the save handler; its Preset and genMetadata must be set.
        /// </summary>
        public void Show(CurrentPreset currentPreset)
        {
            this._currentPreset = currentPreset;
            MapGenMetadata md = this._currentPreset.Preset.genMetadata;
            this.InitInputField(this._itemsInputField, md.ItemsTableIds);
            this.InitInputField(this._monstersInputField, md.MonstersTableIds);
            this.InitInputField(this._specialItemsTableIdsInputField, md.SpecialItemsTableIds);
            this.InitInputField(this._specialMobsTableIdsInputField, md.SpecialMonstersTableIds);
            this._specialItemsCountInputField.text = md.SpecialItemsSpawnCount.ToString();
            this._specialMobsCountInputField.text = md.SpecialMonstersSpawnCount.ToString();
            this._presetWeightInputField.text = md.PresetWeight.ToString();
            this._spawnUniqueToggle.isOn = md.SpawnUnique;
            // The dropdown index is the enum value minus one, and the save handler adds one back,
            // so the option order must match the PresetType order.
            this._presetTypeDropdown.value = (int)this._currentPreset.Preset.presetType - 1;
            this.gameObject.SetActive(true);
            this._freeViewCameraMover.enabled = false;
        }

        private void Awake()
        {
            this._saveButton.onClick.AddListener(this.OnSaveButtonClick);
            this._cancelButton.onClick.AddListener(this.OnCancelButtonClick);
        }

        private void OnDisable()
        {
            this._freeViewCameraMover.enabled = true;
        }

        /// <summary>
        /// The list fields are cleared and refilled in place on the metadata. Counts and weight go
        /// through Convert.ToInt32, which throws FormatException for text such as "" or "3.5".
        /// </summary>
        private void OnSaveButtonClick()
        {
            MapGenMetadata md = this._currentPreset.Preset.genMetadata;
            this.SetContent(this._itemsInputField, md.ItemsTableIds);
            this.SetContent(this._monstersInputField, md.MonstersTableIds);
            this.SetContent(this._specialItemsTableIdsInputField, md.SpecialItemsTableIds);
            this.SetContent(this._specialMobsTableIdsInputField, md.SpecialMonstersTableIds);
            md.SpecialItemsSpawnCount = Convert.ToInt32(this._specialItemsCountInputField.text);
            md.SpecialMonstersSpawnCount = Convert.ToInt32(this._specialMobsCountInputField.text);
            md.PresetWeight = Convert.ToInt32(this._presetWeightInputField.text);
            md.SpawnUnique = this._spawnUniqueToggle.isOn;
            this._currentPreset.Preset.presetType = (PresetType)(this._presetTypeDropdown.value + 1);
            this._presetManager.SavePreset();
            this.gameObject.SetActive(false);
        }

        private void OnCancelButtonClick()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Joins entries with commas, for example ["a","b"] gives "a,b"; an empty list gives empty
        /// text.
        /// </summary>
        private void InitInputField(InputField inputField, List<string> content)
        {
            if (content.Count > 0)
            {
                inputField.text = string.Join(',', content);
            }
            else
            {
                inputField.text = string.Empty;
            }
        }

        /// <summary>
        /// Mutates the caller's list, so the metadata's own list is updated. "a,b" gives ["a","b"],
        /// and "a, b" keeps the space as " b". "a,,b" keeps an empty entry, while empty text leaves
        /// the list empty.
        /// </summary>
        private void SetContent(InputField inputField, List<string> content)
        {
            content.Clear();
            string strContent = inputField.text;

            if (!string.IsNullOrEmpty(strContent))
            {
                if (strContent.Contains(','))
                {
                    content.AddRange(strContent.Split(','));
                }
                else
                {
                    content.Add(strContent);
                }
            }
        }
    }
}
