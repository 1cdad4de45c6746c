using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Options of the player spawn brush: which spawn point a click places.
    /// </summary>
    public class LevelSpawnBrushPanel : MonoBehaviour
    {
        [SerializeField] private Dropdown _dropdown;

        /// <summary>
        /// The options follow the enum order, so the dropdown index is the enum value.
        /// </summary>
        public LevelSpawnBrushType CurrentBrush => (LevelSpawnBrushType)_dropdown.value;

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
            foreach (LevelSpawnBrushType value in (LevelSpawnBrushType[])Enum.GetValues(typeof(LevelSpawnBrushType)))
            {
                options.Add(new Dropdown.OptionData(value.ToString()));
            }
            _dropdown.AddOptions(options);
        }
    }
}
