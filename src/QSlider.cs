/*
 * Sets up a slider with a label, a range and a default value, and shows its value as an integer or
 * as a percentage. User changes update that label and are forwarded as OnSliderChanged.
 */
using System;
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class QSlider : MonoBehaviour {

		[SerializeField] private Slider _slider = default;
		[SerializeField] private SliderWrapper _sliderWrapper;
		[SerializeField] private LocalizableLabel _label = default;
		[SerializeField] private TextMeshProUGUI _valueLabel = default;

		public event Action<float> OnSliderChanged = delegate(float a) {  };
		public Navigable Navigable => _sliderWrapper;

		public void Initialize(string label, float minValue, float maxValue, float defaultValue, bool isInt) {
			_label.ChangeLabel(label);
			_slider.minValue = minValue;
			_slider.maxValue = maxValue;
			// The default is set without notification, so the label is updated by hand below
			// because no event fires.
			_slider.SetValueWithoutNotify(defaultValue);
			_slider.wholeNumbers = isInt;
			// The navigation step is 1 for whole-number sliders and 0.05 otherwise.
			_sliderWrapper.SetSliderStep(isInt ? 1 : 0.05f);
			UpdateValueLabel(defaultValue);
			_slider.onValueChanged.AddListener(OnSliderValueChanged);
		}

		public void SetValue(float value) {
			// Assigning a new value fires onValueChanged, which already updates the label and
			// raises OnSliderChanged; the extra label update also covers a value that did not
			// change.
			_slider.value = value;
			UpdateValueLabel(value);
		}
		
		private void OnSliderValueChanged(float value) {
			UpdateValueLabel(value);
			OnSliderChanged(value);
		}

		private void UpdateValueLabel(float value) {
			_valueLabel.text = _slider.wholeNumbers ? ((int) value).ToString() : FormatHelper.To100Percent(value, false);
		}
	}
}
