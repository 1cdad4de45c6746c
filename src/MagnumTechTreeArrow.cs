/*
 * Draws one segment of a tech tree connector. It places the segment at a start point, picks a red
 * or green sprite, and sizes it as a 2×42 vertical strip or a 42×2 horizontal strip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumTechTreeArrow: MonoBehaviour
    {
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _greenArrowSprite;
        [SerializeField] private Sprite _redArrowSprite;
        
        public void Initialize(Vector2 startPoint, bool isVert, bool isRed)
        {
            _rectTransform.anchoredPosition = startPoint;
            _icon.sprite = isRed ? _redArrowSprite : _greenArrowSprite;
            _rectTransform.sizeDelta = isVert ? new Vector2(2, 42) : new Vector2(42, 2);
        }
    }
}
