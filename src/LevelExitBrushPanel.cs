using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Options of the level exit brush: which exit a click places.
    /// </summary>
    public class LevelExitBrushPanel : MonoBehaviour
    {
        [SerializeField] private Dropdown _dropdown;

        /// <summary>
        /// The options follow the enum order, so the dropdown index is the enum value.
        /// </summary>
        public LevelExitBrushType CurrentBrush => (LevelExitBrushType)_dropdown.value;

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
            _dropdown.ClearOptions();
            var options = new List<Dropdown.OptionData>();
            foreach (LevelExitBrushType value in (LevelExitBrushType[])Enum.GetValues(typeof(LevelExitBrushType)))
            {
                options.Add(new Dropdown.OptionData(value.ToString()));
            }
            _dropdown.AddOptions(options);
        }
    }
}
