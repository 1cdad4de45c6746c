/*
 * Edits the red, green and blue channels of a color with three sliders whose values are treated as
 * 0–255. Each slider change updates that channel, its text label and a preview image, then raises
 * OnColorChanged with the whole color. The close button only hides the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ColorPickuper : MonoBehaviour
    {
        [SerializeField] private Image _colorPreview;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Slider _redSlider;
        [SerializeField] private Text _redColorVal;
        [SerializeField] private Slider _greenSlider;
        [SerializeField] private Text _greenColorVal;
        [SerializeField] private Slider _blueSlider;
        [SerializeField] private Text _blueColorVal;

        private Color _targetColor;
        /// <summary>
        /// Starts with an empty handler so it can be raised with no subscribers.
        /// </summary>
        public event Action<Color> OnColorChanged = _ => { };

        /// <summary>
        /// Alpha is kept from color, since the handlers only overwrite r, g and b. A Unity slider
        /// runs its listeners when its value changes, which refreshes the labels and preview and
        /// raises OnColorChanged, but the listeners exist only after Awake has run.
        /// </summary>
        public void Initialize(Color color)
        {
            _targetColor = color;
            _redSlider.value = color.r * 255f;
            _greenSlider.value = color.g * 255f;
            _blueSlider.value = color.b * 255f;
        }

        private void Awake()
        {
            _closeButton.onClick.AddListener(OnCloseButtonClicked);
            _redSlider.onValueChanged.AddListener(OnRedSliderValueChanged);
            _greenSlider.onValueChanged.AddListener(OnGreenSliderValueChanged);
            _blueSlider.onValueChanged.AddListener(OnBlueSliderValueChanged);
        }

        private void OnRedSliderValueChanged(float arg0)
        {
            // A slider at 128 gives 128 / 255 ≈ 0.502 for the channel.
            _targetColor.r = arg0 / 255f;
            _redColorVal.text = arg0.ToString();
            _colorPreview.color = _targetColor;
            OnColorChanged(_targetColor);
        }
        
        private void OnGreenSliderValueChanged(float arg0)
        {
            _targetColor.g = arg0 / 255f;
            _greenColorVal.text = arg0.ToString();
            _colorPreview.color = _targetColor;
            OnColorChanged(_targetColor);
        }
        
        private void OnBlueSliderValueChanged(float arg0)
        {
            _targetColor.b = arg0 / 255f;
            _blueColorVal.text = arg0.ToString();
            _colorPreview.color = _targetColor;
            OnColorChanged(_targetColor);
        }
        
        private void OnCloseButtonClicked()
        {
            gameObject.SetActive(false);
        }
    }
}
