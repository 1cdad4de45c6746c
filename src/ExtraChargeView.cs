/*
 * Shows a price charge percent, colored as a discount when it is negative and as an extra charge
 * otherwise. While the pointer is over it, a tooltip shows the matching localized label and the
 * percent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
	public class ExtraChargeView : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
	{
		[SerializeField]
		private TextMeshProUGUI _text;

		[SerializeField]
		private Color _discountColor;

		[SerializeField]
		private Color _extraChargeColor;

		private float _chargePercent;

		public bool IsShowedTooltip { get; private set; }

		public void Initialize(float chargePercent)
		{
			_chargePercent = chargePercent;
			_text.text = FormatHelper.To100Percent(chargePercent);
			_text.color = ((!(chargePercent < 0f)) ? _extraChargeColor : _discountColor);
			Localization.ActualizeFontAndSize(_text);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			IsShowedTooltip = true;
			string str = Localization.Get((_chargePercent < 0f) ? "ui.label.discount" : "ui.label.extracharge");
			string str2 = FormatHelper.To100Percent(_chargePercent, false);
			SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(str + " " + str2);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			IsShowedTooltip = false;
			// The bool conversion uses Unity's object check, so nothing is hidden when the tooltip
			// factory is missing or destroyed.
			if ((bool)SingletonMonoBehaviour<TooltipFactory>.Instance)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
			}
		}

		private void OnDisable()
		{
			IsShowedTooltip = false;
			// OnPointerExit never reads its event data, so passing null is fine and hides an open
			// tooltip on disable.
			OnPointerExit(null);
		}
	}
}
