/*
 * Holds three looks for a starmap space-object button (green, light green and red) and applies one
 * by writing sprites and caption colours into the CommonButton. In every scheme the pressed
 * caption colour equals the normal one. Green uses different caption colours for satellites and
 * other objects. Light green also sets the disabled sprite and disabled caption colour, and red
 * leaves the count text colour untouched.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StarmapSpaceObjectPanelVisualWrapper : MonoBehaviour
    {
        [SerializeField]
        private CommonButton _button;

        /// <summary>
        /// Recoloured yellow by MakeGreen and MakeLightGreen when the object has a subscription.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _countText;

        [SerializeField]
        private Sprite _greenBg;
        [SerializeField]
        private Sprite _greenBgPressed;
        [SerializeField]
        private Sprite _greenBgHover;
        [SerializeField]
        private Color _greenNormalCaptionColor = Color.white;
        [SerializeField]
        private Color _greenHoverCaptionColor = Color.white;
        /// <summary>
        /// In MakeGreen, these replace the green caption colours when isSatelite is true.
        /// </summary>
        [SerializeField]
        private Color _sateliteNormalCaptionColor = Color.white;
        [SerializeField]
        private Color _sateliteHoverCaptionColor = Color.white;

        [SerializeField]
        private Sprite _lightGreenBg;
        [SerializeField]
        private Sprite _lightGreenBgPressed;
        [SerializeField]
        private Sprite _lightGreenBgHover;
        [SerializeField]
        private Color _lightGreenNormalCaptionColor = Color.white;
        [SerializeField]
        private Color _lightGreenHoverCaptionColor = Color.white;

        [SerializeField]
        private Sprite _redBg;
        [SerializeField]
        private Sprite _redBgPressed;
        [SerializeField]
        private Sprite _redBgHover;
        [SerializeField]
        private Color _redNormalCaptionColor = Color.white;
        [SerializeField]
        private Color _redHoverCaptionColor = Color.white;

        public void MakeGreen(bool isSatelite, bool hasSubscribed)
        {
            var normalCaptionColor = isSatelite ? _sateliteNormalCaptionColor : _greenNormalCaptionColor;
            var hoverCaptionColor = isSatelite ? _sateliteHoverCaptionColor : _greenHoverCaptionColor;

            // The normal colour and background go through the button's Refresh calls, while the
            // hover and pressed values are plain field assignments.
            _button.RefreshNormalCaptionColor(normalCaptionColor);
            _button.hoverCaptionColor = hoverCaptionColor;
            _button.pressedCaptionColor = normalCaptionColor;

            _button.normalBgSprite = _greenBg;
            _button.pressedBgSprite = _greenBgPressed;
            _button.hoverBgSprite = _greenBgHover;
            _button.RefreshNormalBackground(_greenBg);
            // For example, a subscribed satellite gets a yellow count next to the satellite
            // caption colour.
            _countText.color = hasSubscribed ? Colors.Yellow : normalCaptionColor;
        }

        public void MakeLightGreen(bool hasSubscribed)
        {
            _button.RefreshNormalCaptionColor(_lightGreenNormalCaptionColor);
            _button.hoverCaptionColor = _lightGreenHoverCaptionColor;
            _button.pressedCaptionColor = _lightGreenNormalCaptionColor;

            _button.normalBgSprite = _lightGreenBg;
            // The disabled background is the pressed sprite, so the selected, non-interactive
            // button looks pressed. MakeGreen and MakeRed never reset the disabled sprite or
            // disabled caption colour, so after a MakeLightGreen call these values stay until the
            // next MakeLightGreen call.
            _button.disabledBgSprite = _lightGreenBgPressed;
            _button.pressedBgSprite = _lightGreenBgPressed;
            _button.hoverBgSprite = _lightGreenBgHover;
            _button.RefreshNormalBackground(_lightGreenBg);
            _countText.color = hasSubscribed ? Colors.Yellow : _lightGreenNormalCaptionColor;
            // The disabled caption colour matches the count colour, including yellow when
            // subscribed.
            _button.disabledCaptionColor = _countText.color;
        }

        /// <summary>
        /// The count text colour is not changed. StarmapSpaceObjectPanel empties the count text
        /// before calling this for unavailable objects.
        /// </summary>
        public void MakeRed()
        {
            _button.RefreshNormalCaptionColor(_redNormalCaptionColor);
            _button.hoverCaptionColor = _redHoverCaptionColor;
            _button.pressedCaptionColor = _redNormalCaptionColor;

            _button.normalBgSprite = _redBg;
            _button.pressedBgSprite = _redBgPressed;
            _button.hoverBgSprite = _redBgHover;
            _button.RefreshNormalBackground(_redBg);
        }
    }
}
