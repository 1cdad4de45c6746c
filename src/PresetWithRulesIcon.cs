/*
 * Shows one preset header through a PresetIcon, with a remove button whose click raises
 * OnRemovePreset carrying this icon. The owner reads Header from it to drop the matching id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class PresetWithRulesIcon : MonoBehaviour
    {
        [SerializeField] private PresetIcon _presetIcon;
        [SerializeField] private Button _removeButton;

        public PresetHeader Header { get; private set; }
        
        /// <summary>
        /// Starts as an empty lambda, so a click can raise it with no subscriber.
        /// </summary>
        public event Action<PresetWithRulesIcon> OnRemovePreset = a => { };

        public void Initialize(PresetHeader preset)
        {
            Header = preset;
            _presetIcon.Initialize(Header, null, null);
        }

        private void Start()
        {
            _removeButton.onClick.AddListener(OnRemoveButtonClicked);
        }

        private void OnRemoveButtonClicked()
        {
            OnRemovePreset(this);
        }
    }
}
