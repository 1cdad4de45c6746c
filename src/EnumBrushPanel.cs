using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Options of a brush that places one of an enum's values, picked from a dropdown.
    /// </summary>
    public class EnumBrushPanel<TBrush> : MonoBehaviour where TBrush : Enum
    {
        [SerializeField] private Dropdown _dropdown;

        /// <summary>
        /// The options follow the enum order, so the dropdown index is the enum value.
        /// </summary>
        protected TBrush Current => (TBrush)Enum.ToObject(typeof(TBrush), _dropdown.value);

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
            foreach (TBrush value in (TBrush[])Enum.GetValues(typeof(TBrush)))
            {
                options.Add(new Dropdown.OptionData(value.ToString()));
            }
            _dropdown.AddOptions(options);
        }
    }
}
