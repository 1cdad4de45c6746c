/*
 * Integer slider whose label shows the rounded value. Initialize sets the range and default
 * without raising the slider event and updates the label itself; later moves update it through the
 * listener added in Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ContextMenuSliderButton : MonoBehaviour
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private Image _slideBar;
        [SerializeField] private TextMeshProUGUI _rightStackVal;
        [SerializeField] private SliderWrapper _sliderWrapper;

        public int Value => Mathf.RoundToInt(_slider.value);

        private void Start()
        {
            _slider.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(float arg0)
        {
            _rightStackVal.text = Value.ToString();
        }
        
        public void Initialize(int defaultValue, int minValue, int maxValue)
        {
            _slider.minValue = minValue;
            _slider.maxValue = maxValue;
            // Equal min and max disable the slider and show _slideBar; max above min enables it
            // and hides the bar.
            _slider.enabled = maxValue > minValue;
            _slideBar.gameObject.SetActive(maxValue == minValue);

            _slider.SetValueWithoutNotify(defaultValue);
            _sliderWrapper.SetSliderStep(1f);
            OnValueChanged(defaultValue);
        }
    }
}
