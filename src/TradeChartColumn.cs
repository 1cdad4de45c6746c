/*
 * Scales a chart column's image between a minimum height and the column's own height according to
 * price. It picks a rising or falling sprite by comparing the price with the previous one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TradeChartColumn : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private HintTooltipHandler _tooltipHandler;
        [SerializeField] private Sprite _costUpChart;
        [SerializeField] private Sprite _costDownChart;
        [SerializeField] private float _minHeight;
        [SerializeField] private float _maxPriceInColumn;

        public void Initialize(float price, float prevPrice)
        {
            var rect = transform as RectTransform;
            
            _tooltipHandler.SetTag($"{Mathf.RoundToInt(price)}");
            
            var height = _maxPriceInColumn;
            var normPrice = Mathf.Clamp(price, 0, height) / height;

            // Example: with _maxPriceInColumn 100, a price of 50, _minHeight 10 and a column 110
            // high, the image is 60 high. Prices above the cap are clamped and draw at full
            // height.
            var newHeight = Mathf.Lerp(_minHeight, rect.sizeDelta.y, normPrice);

            var r = _image.rectTransform;
            r.sizeDelta = new Vector2(r.sizeDelta.x, newHeight);

            _image.sprite = price >= prevPrice ? _costUpChart : _costDownChart;
        }
    }
}
