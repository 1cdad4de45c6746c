/*
 * Wraps a TMP dropdown with a localized label. It fills the dropdown from a list of strings and
 * forwards user changes as OnDropdownChanged with the chosen option index.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class QDropdown : MonoBehaviour {
		
		[SerializeField] private TMP_Dropdown _dropdown = default;
		[SerializeField] private LocalizableLabel _label = default;
		[SerializeField] private Image _background = default;
		[SerializeField] private DropdownWrapper _dropdownWrapper;

		/// <summary>
		/// Starts with an empty delegate so that raising the event needs no null check.
		/// </summary>
		public event Action<int> OnDropdownChanged = delegate(int a) {  };
		public Navigable Navigable => _dropdownWrapper;

		public void Initialize(string label, List<string> optionTexts, int defaultIndex = 0) {
			_label.ChangeLabel(label);
			Initialize(optionTexts, defaultIndex);
		}

		public void Initialize(List<string> optionTexts, int defaultIndex = 0) {
			_dropdown.ClearOptions();
			var options = new List<TMP_Dropdown.OptionData>();
			for (int i = 0; i < optionTexts.Count; i++) {
				var data = new TMP_Dropdown.OptionData(optionTexts[i]);
				options.Add(data);
			}
			_dropdown.AddOptions(options);
			// Setting the default without notification keeps the initial selection from raising
			// OnDropdownChanged.
			_dropdown.SetValueWithoutNotify(defaultIndex);
			// Each Initialize call adds one more listener to onValueChanged.
			_dropdown.onValueChanged.AddListener(value => { OnDropdownChanged(value);});
		}

		public void SetValue(int index) {
			// Unlike the default set in Initialize, assigning value fires onValueChanged, and so
			// OnDropdownChanged, when the index changes.
			_dropdown.value = index;
		}
	}
}
