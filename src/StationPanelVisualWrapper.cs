/*
 * Applies one of five looks (green, light green, red, light red or mission) to a station button by
 * writing sprites and caption colours into its CommonButton. Each of the four colour schemes sets
 * the normal, hover, pressed and disabled caption colours, with pressed and disabled equal to
 * normal, plus the normal, pressed and hover backgrounds. MakeMission swaps only the backgrounds
 * and keeps the caption colours from whichever scheme was applied before it. None of the methods
 * sets a disabled background sprite.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StationPanelVisualWrapper : MonoBehaviour
    {
        /// <summary>
        /// The button these methods restyle. Every method overwrites its normal, pressed and hover
        /// backgrounds.
        /// </summary>
        [SerializeField]
        private CommonButton _button;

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

        [SerializeField]
        private Sprite _lightRedBg;
        [SerializeField]
        private Sprite _lightRedBgPressed;
        [SerializeField]
        private Sprite _lightRedBgHover;
        [SerializeField]
        private Color _lightRedNormalCaptionColor = Color.white;
        [SerializeField]
        private Color _lightRedHoverCaptionColor = Color.white;

        /// <summary>
        /// The mission look has backgrounds only and no caption colours of its own.
        /// </summary>
        [SerializeField]
        private Sprite _missionBg;
        [SerializeField]
        private Sprite _missionBgPressed;
        [SerializeField]
        private Sprite _missionBgHover;

        /// <summary>
        /// Unlike the starmap wrapper's MakeGreen, this also sets the disabled caption colour, so a
        /// non-interactive station button keeps the green text colour.
        /// </summary>
        public void MakeGreen()
        {
            _button.RefreshNormalCaptionColor(_greenNormalCaptionColor);
            _button.hoverCaptionColor = _greenHoverCaptionColor;
            _button.pressedCaptionColor = _greenNormalCaptionColor;
            _button.disabledCaptionColor = _greenNormalCaptionColor;

            _button.normalBgSprite = _greenBg;
            _button.pressedBgSprite = _greenBgPressed;
            _button.hoverBgSprite = _greenBgHover;
            // The sprite passed to RefreshNormalBackground is the same one just stored as
            // normalBgSprite, so the stored and shown backgrounds agree.
            _button.RefreshNormalBackground(_greenBg);
        }

        /// <summary>
        /// Same steps as MakeGreen, using the light-green sprites and colours.
        /// </summary>
        public void MakeLightGreen()
        {
            _button.RefreshNormalCaptionColor(_lightGreenNormalCaptionColor);
            _button.hoverCaptionColor = _lightGreenHoverCaptionColor;
            _button.pressedCaptionColor = _lightGreenNormalCaptionColor;
            _button.disabledCaptionColor = _lightGreenNormalCaptionColor;

            _button.normalBgSprite = _lightGreenBg;
            _button.pressedBgSprite = _lightGreenBgPressed;
            _button.hoverBgSprite = _lightGreenBgHover;
            _button.RefreshNormalBackground(_lightGreenBg);
        }

        /// <summary>
        /// Calling this after, for example, MakeRed gives red caption colours over mission
        /// backgrounds, because no caption colour is written here.
        /// </summary>
        public void MakeMission()
        {
            _button.normalBgSprite = _missionBg;
            _button.pressedBgSprite = _missionBgPressed;
            _button.hoverBgSprite = _missionBgHover;
            _button.RefreshNormalBackground(_missionBg);
        }

        /// <summary>
        /// Same steps as MakeGreen, using the red sprites and colours.
        /// </summary>
        public void MakeRed()
        {
            _button.RefreshNormalCaptionColor(_redNormalCaptionColor);
            _button.hoverCaptionColor = _redHoverCaptionColor;
            _button.pressedCaptionColor = _redNormalCaptionColor;
            _button.disabledCaptionColor = _redNormalCaptionColor;

            _button.normalBgSprite = _redBg;
            _button.pressedBgSprite = _redBgPressed;
            _button.hoverBgSprite = _redBgHover;
            _button.RefreshNormalBackground(_redBg);
        }

        /// <summary>
        /// Same steps as MakeGreen, using the light-red sprites and colours.
        /// </summary>
        public void MakeLightRed()
        {
            _button.RefreshNormalCaptionColor(_lightRedNormalCaptionColor);
            _button.hoverCaptionColor = _lightRedHoverCaptionColor;
            _button.pressedCaptionColor = _lightRedNormalCaptionColor;
            _button.disabledCaptionColor = _lightRedNormalCaptionColor;

            _button.normalBgSprite = _lightRedBg;
            _button.pressedBgSprite = _lightRedBgPressed;
            _button.hoverBgSprite = _lightRedBgHover;
            // The light-red normal sprite is shown at once, while the pressed and hover sprites
            // apply on later button state changes.
            _button.RefreshNormalBackground(_lightRedBg);
        }
    }
}
