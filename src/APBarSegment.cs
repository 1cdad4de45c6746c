using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// One pooled slice of the action point bar: the normal sprite while the point is available,
    /// the disabled sprite once it is spent.
    /// </summary>
    public class APBarSegment : MonoBehaviour
    {
        [SerializeField] private Image _image;

        private Sprite _normalSprite;
        private Sprite _disabledSprite;

        public void Initialize(Sprite normalSprite, Sprite disabledSprite)
        {
            _normalSprite = normalSprite;
            _disabledSprite = disabledSprite;
            SetState(true);
        }

        public void SetState(bool filled)
        {
            _image.sprite = filled ? _normalSprite : _disabledSprite;
        }
    }
}
