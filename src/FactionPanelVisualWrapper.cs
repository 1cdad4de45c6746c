/*
 * Switches a faction panel's button between two color schemes, green and light green. It sets the
 * button's caption colors and its normal, pressed and hover background sprites, and tints the
 * count text to match. In both schemes a subscribed faction gets a yellow normal caption, while
 * the pressed caption and the count text use the scheme's normal caption color.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	public class FactionPanelVisualWrapper : MonoBehaviour
	{
		[SerializeField]
		private CommonButton _button;

		[SerializeField]
		private TextMeshProUGUI _countText;

		[SerializeField]
		private Sprite _greenBg;

		[SerializeField]
		private Sprite _greenBgPressed;

		[SerializeField]
		private Sprite _greenBgHover;

		[SerializeField]
		private Sprite _lightGreenBg;

		[SerializeField]
		private Sprite _lightGreenBgPressed;

		[SerializeField]
		private Sprite _lightGreenBgHover;

		[SerializeField]
		private Color _greenNormalCaptionColor = Color.white;

		[SerializeField]
		private Color _greenHoverCaptionColor = Color.white;

		[SerializeField]
		private Color _lightGreenNormalCaptionColor = Color.white;

		[SerializeField]
		private Color _lightGreenHoverCaptionColor = Color.white;

		public void MakeGreen(bool subscribed)
		{
			Color greenNormalCaptionColor = _greenNormalCaptionColor;
			Color greenHoverCaptionColor = _greenHoverCaptionColor;
			// The yellow override applies only to the normal caption; the hover caption is still
			// set to the scheme's hover color.
			_button.RefreshNormalCaptionColor(subscribed ? Colors.Yellow : greenNormalCaptionColor);
			_button.hoverCaptionColor = greenHoverCaptionColor;
			_button.pressedCaptionColor = greenNormalCaptionColor;
			_button.normalBgSprite = _greenBg;
			_button.pressedBgSprite = _greenBgPressed;
			_button.hoverBgSprite = _greenBgHover;
			_button.RefreshNormalBackground(_greenBg);
			_countText.color = greenNormalCaptionColor;
		}

		public void MakeLightGreen(bool subscribed)
		{
			Color lightGreenNormalCaptionColor = _lightGreenNormalCaptionColor;
			_button.RefreshNormalCaptionColor(subscribed ? Colors.Yellow : lightGreenNormalCaptionColor);
			_button.hoverCaptionColor = _lightGreenHoverCaptionColor;
			_button.pressedCaptionColor = lightGreenNormalCaptionColor;
			_button.normalBgSprite = _lightGreenBg;
			_button.pressedBgSprite = _lightGreenBgPressed;
			_button.hoverBgSprite = _lightGreenBgHover;
			_button.RefreshNormalBackground(_lightGreenBg);
			_countText.color = _lightGreenNormalCaptionColor;
		}
	}
}
