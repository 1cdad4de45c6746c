/*
 * Sizes a single-text tooltip to its wrapped text, capped at a given width, and places it at the
 * pointer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class SimpleTextTooltip : BaseTooltip
	{
		public void Initialize(float width, string desc)
		{
			base.ResetFade();
			// A tall temporary box lets the text wrap at the full width before it is measured.
			this.description.rectTransform.sizeDelta = new Vector2(width, 1000f);
			this.description.text = FormatHelper.FirstLetterToUpperCase(desc);
			Localization.ActualizeFontAndSize(this.description, TextContext.None);
			this.description.ForceMeshUpdate(false, false);
			Vector2 preferredValues = this.description.GetPreferredValues(width, 0f);
			// Example: width 300 and a preferred size of 180 by 40 give a text box of 180 by 50.
			// With 12 units of horizontal padding, the tooltip becomes 192 by 50.
			Vector2 sizeDelta = new Vector2((preferredValues.x > width) ? width : preferredValues.x, preferredValues.y + 10f);
			this.description.rectTransform.sizeDelta = sizeDelta;
			sizeDelta.x += 12f;
			this.tooltipTransform.sizeDelta = sizeDelta;
			this.RecalculatePosition(Input.mousePosition);
		}

		public void SetTextColor(Color color)
		{
			this.description.color = color;
		}

		public RectTransform tooltipTransform;

		public TextMeshProUGUI description;
	}
}
