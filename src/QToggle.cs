/*
 * A labelled toggle that forwards user changes as OnToggleChanged. SetValue notifies listeners and
 * SetValueWithoutNotify does not.
 */
using System;
using MELLAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class QToggle : MonoBehaviour {

		[SerializeField] private Toggle _toggle = default;
		[SerializeField] private LocalizableLabel _label = default;
		[SerializeField] private ToggleWrapper _toggleWrapper;

		public event Action<bool> OnToggleChanged = delegate(bool a) {  };
		public Navigable Navigable => _toggleWrapper;

		public void Initialize(string label, bool defaultValue = false) {
			_label.ChangeLabel(label);
			_toggle.SetIsOnWithoutNotify(defaultValue);
			_toggle.onValueChanged.AddListener(isOn => OnToggleChanged(isOn));
		}
		
		public void SetValue(bool value) {
			_toggle.isOn = value;
		}

		public void SetValueWithoutNotify(bool value) {
			_toggle.SetIsOnWithoutNotify(value);
		}

		public void ClearAllListeners() {
			// Replaces every subscriber with an empty delegate. The toggle's own listener stays
			// and keeps raising the now-empty event.
			OnToggleChanged = delegate(bool a) { };
		}
	}
}
