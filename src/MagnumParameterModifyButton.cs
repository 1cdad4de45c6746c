/*
 * Configures one shared CommonButton as an up, down or plus control. Each Initialize method swaps
 * in that variant's four background sprites (normal, hover, pressed, disabled), then sets whether
 * the button can be used. The button stays exposed through Button so callers can subscribe to it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class MagnumParameterModifyButton : MonoBehaviour
    {
        [SerializeField] private CommonButton _button;

        /// <summary>
        /// Each group of four sprites is one variant; the Initialize methods never mix sprites from
        /// different groups.
        /// </summary>
        [SerializeField] private Sprite _upDisabledSprite;
        [SerializeField] private Sprite _upNormalSprite;
        [SerializeField] private Sprite _upHoverSprite;
        [SerializeField] private Sprite _upPressedSprite;

        [SerializeField] private Sprite _downDisabledSprite;
        [SerializeField] private Sprite _downNormalSprite;
        [SerializeField] private Sprite _downHoverSprite;
        [SerializeField] private Sprite _downPressedSprite;

        [SerializeField] private Sprite _plusDisabledSprite;
        [SerializeField] private Sprite _plusNormalSprite;
        [SerializeField] private Sprite _plusHoverSprite;
        [SerializeField] private Sprite _plusPressedSprite;

        public CommonButton Button => _button;

        public void InitializeUp(bool disabled)
        {
            _button.normalBgSprite = _upNormalSprite;
            _button.hoverBgSprite = _upHoverSprite;
            _button.pressedBgSprite = _upPressedSprite;
            _button.disabledBgSprite = _upDisabledSprite;
            // A true "disabled" turns into a non-interactable button. The sprites are assigned
            // before this call, so the chosen variant is in place when the state is applied.
            _button.SetInteractable(!disabled, true);
        }
        public void InitializeDown(bool disabled)
        {
            _button.normalBgSprite = _downNormalSprite;
            _button.hoverBgSprite = _downHoverSprite;
            _button.pressedBgSprite = _downPressedSprite;
            _button.disabledBgSprite = _downDisabledSprite;
            _button.SetInteractable(!disabled, true);
        }

        public void InitializePlus(bool disabled)
        {
            _button.normalBgSprite = _plusNormalSprite;
            _button.hoverBgSprite = _plusHoverSprite;
            _button.pressedBgSprite = _plusPressedSprite;
            _button.disabledBgSprite = _plusDisabledSprite;
            _button.SetInteractable(!disabled, true);
        }
    }
}
