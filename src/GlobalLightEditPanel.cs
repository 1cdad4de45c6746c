/*
 * Edits a global light intensity and color. Initialize loads the values without raising
 * OnValueChanged. After that, slider moves and picker choices update the properties, the label and
 * the color swatch, then raise OnValueChanged so listeners can read GlobalIntencity and
 * GlobalColor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class GlobalLightEditPanel : MonoBehaviour
    {
        [SerializeField] private Slider _intensitySlider;
        [SerializeField] private Text _intensityVal;
        [SerializeField] private Button _colorButton;
        [SerializeField] private Image _colorImg;
        [SerializeField] private ColorPickuper _colorPickuper;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check when nothing is
        /// subscribed.
        /// </summary>
        public event Action OnValueChanged = ()=>{};

        public float GlobalIntencity
        {
            get; set;
        }

        public Color GlobalColor
        {
            get; set;
        }
        

        private void Awake()
        {
            _intensitySlider.onValueChanged.AddListener(OnIntensityValChanged);
            _colorButton.onClick.AddListener(OnColorClicked);
            _colorPickuper.OnColorChanged += ColorPickuperOnColorChanged;
        }

        private void ColorPickuperOnColorChanged(Color obj)
        {
            GlobalColor = obj;
            _colorImg.color = GlobalColor;
            OnValueChanged();
        }

        private void OnIntensityValChanged(float arg0)
        {
            // Each slider unit is 0.05 of intensity, so a slider value of 20 gives an intensity of
            // 1.
            var val = arg0 * 0.05f;
            GlobalIntencity = val;
            _intensityVal.text = val.ToString();
            OnValueChanged();
        }

        public void Initialize(float intencity,Color color)
        {
            GlobalIntencity = intencity;
            GlobalColor = color;
            _colorImg.color = GlobalColor;
            // Inverts the slider scaling, so an intensity of 1.5 puts the slider at 30.
            // SetValueWithoutNotify keeps Initialize from raising OnValueChanged.
            _intensitySlider.SetValueWithoutNotify(GlobalIntencity / 0.05f);
            _intensityVal.text = GlobalIntencity.ToString();
        }
        private void OnColorClicked()
        {
            _colorPickuper.gameObject.SetActive(true);
            _colorPickuper.Initialize(GlobalColor);
        }
    }
}
