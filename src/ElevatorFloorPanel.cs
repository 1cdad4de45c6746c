/*
 * One floor entry in an elevator list. Initialize fills the localized caption and floor number and
 * stores the location's internal id. It marks the current floor with a yellow border and yellow
 * text and makes that floor's button non-interactable. Clicking the button raises GoToLocation
 * with the stored id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class ElevatorFloorPanel : MonoBehaviour
	{
		public event Action<string> GoToLocation = (string a) => { };

		[SerializeField]
		private CommonButton _button;

		[SerializeField]
		private TextMeshProUGUI _floorNumber;

		[SerializeField]
		private TextMeshProUGUI _floorCaption;

		[SerializeField]
		private Image _yellowBorder;

		[SerializeField]
		private Color _yellowColor;

		[SerializeField]
		private Color _captionNormalColor;

		[SerializeField]
		private Color _floorNumberNormalColor;

		private bool _isCurrent;

		private string _locInternalId;

		public void Initialize(int floorNumber, string locTag, GameLocation location, bool current)
		{
			_floorCaption.text = Localization.Get(locTag);
			_floorNumber.text = floorNumber.ToString();
			_locInternalId = location.UniqueInternalID;
			_isCurrent = current;
			_button.SetInteractable(!_isCurrent, true);
			if (current)
			{
				_yellowBorder.enabled = true;
				_floorCaption.color = _yellowColor;
				_floorNumber.color = _yellowColor;
			}
			else
			{
				_yellowBorder.enabled = false;
				_floorCaption.color = _captionNormalColor;
				_floorNumber.color = _floorNumberNormalColor;
			}
			Localization.ActualizeFontAndSize(_floorCaption);
			Localization.ActualizeFontAndSize(_floorNumber);
		}

		private void Start()
		{
			// Subscribed once here. ButtonOnClick forwards only the stored id, so Initialize must
			// have run before a click.
			_button.OnClick += ButtonOnClick;
		}

		private void ButtonOnClick(CommonButton obj, int clickCount)
		{
			this.GoToLocation(_locInternalId);
		}
	}
}
