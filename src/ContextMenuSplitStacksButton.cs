/*
 * Splits an item's stack in two with a 0..1 slider, exposing the parts as LeftVal and RightVal.
 * Initialize must store the item first, because OnValueChanged reads it and OnDisable clears it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ContextMenuSplitStacksButton : MonoBehaviour
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private TextMeshProUGUI _leftStackVal;
        [SerializeField] private TextMeshProUGUI _rightStackVal;
        [SerializeField] private SliderWrapper _sliderWrapper;

        private BasePickupItem _item;

        public int LeftVal { get; private set; }
        public int RightVal { get; private set; }

        private void Start()
        {
            _slider.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnDisable()
        {
            _item = null;
        }

        private void OnValueChanged(float arg0)
        {
            // Each side keeps at least one item: with StackCount 10, 0.5 gives 5 and 5, while 0
            // clamps to 1 and gives 1 and 9.
            LeftVal = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(0, _item.StackCount, arg0)), 1, _item.StackCount - 1);
            RightVal = _item.StackCount - LeftVal;
            _rightStackVal.text = RightVal.ToString();
            _leftStackVal.text = LeftVal.ToString();
        }

        public void Initialize(BasePickupItem item)
        {
            _item = item;
            _slider.SetValueWithoutNotify(0.5f);
            OnValueChanged(0.5f);
            // The two parts sum to StackCount, so one slider step equals one item, for example 0.1
            // for 10.
            var stepValue = 1f / (LeftVal + RightVal);
            _sliderWrapper.SetSliderStep(stepValue);
        }
    }
}
