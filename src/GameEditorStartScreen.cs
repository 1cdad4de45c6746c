/*
 * Start screen of the editor with two buttons, wired in Awake, that open the preset grid or the
 * world list through the GameEditorUI singleton and then hide this screen. If the preset grid
 * calls its failure callback, this screen is shown again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GameEditorStartScreen : MonoBehaviour
    {
        [SerializeField] private Button _presetEditorButton;
        [SerializeField] private Button _worldStructureEditorButton;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            // Both serialized buttons must be assigned in the inspector before Awake runs.
            _presetEditorButton.onClick.AddListener(OnPresetEditorButtonClicked);
            _worldStructureEditorButton.onClick.AddListener(OnWorldStructureEditorButtonClicked);
        }

        private void OnPresetEditorButtonClicked()
        {
            // Passes a null selection callback and FailedSelectPreset as the failure callback.
            GameEditorUI.Instance.PresetsGridScreen.Show(
                PresetGridRoomTypeFilter.All,
                new List<int>(),
                true,
                (Action<int, PresetType>)null,
                FailedSelectPreset
            );
            // Runs after the grid is shown; FailedSelectPreset undoes it.
            Hide();
        }

        private void FailedSelectPreset()
        {
            Show();
        }

        private void OnWorldStructureEditorButtonClicked()
        {
            GameEditorUI.Instance.WorldListScreen.Show();
            Hide();
        }
    }
}
