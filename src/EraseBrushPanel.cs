using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Options of the erase brush: what a click clears from the cell.
    /// </summary>
    public class EraseBrushPanel : MonoBehaviour
    {
        [SerializeField] private Dropdown _dropdown;

        /// <summary>
        /// The options follow the enum order, so the dropdown index is the enum value.
        /// </summary>
        public ClearBrushType CurrentClearBrush => (ClearBrushType)_dropdown.value;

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
            foreach (ClearBrushType value in (ClearBrushType[])Enum.GetValues(typeof(ClearBrushType)))
            {
                options.Add(new Dropdown.OptionData(value.ToString()));
            }
            _dropdown.AddOptions(options);
        }
    }
}
