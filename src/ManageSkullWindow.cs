/*
 * Asks the player to confirm an action on a pickup item. Configure chooses the prompt and apply
 * label by item kind: applying a skull for SkullRecord items, or removing one for DeviceRecord
 * items whose use effect has a BreakPact key. Apply passes the item to the optional callback and
 * hides the window; Cancel only hides it.
 */
using System;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	[UIView(GameLoopGroup.None, false, false)]
	public class ManageSkullWindow : MonoBehaviour
	{
		[SerializeField] private CommonButton _applyButton;
		[SerializeField] private CommonButton _cancelButton;
		[SerializeField] private TextMeshProUGUI _desc;

		private BasePickupItem _item;
		private Action<BasePickupItem> _onApplyAction;

		public void Configure(BasePickupItem item, Action<BasePickupItem> onApplyAction = null)
		{
			_item = item;

			if (_item.Is<SkullRecord>())
			{
				_desc.text = Localization.Get("ui.dialog.apply_skull");
				_applyButton.ChangeLabel("ui.context.ApplySkull");
			}
			else if (_item.Is<DeviceRecord>())
			{
				// A device without a BreakPact effect keeps whatever text and label the window
				// already shows.
				if (_item.Record<DeviceRecord>().UseEffect.ContainsKey("BreakPact"))
				{
					_desc.text = Localization.Get("ui.dialog.remove_skull");
					_applyButton.ChangeLabel("ui.context.RemoveSkull");
				}
			}
			Localization.ActualizeFontAndSize(_desc, TextContext.LongText);

			_onApplyAction = onApplyAction;
		}

		private void Awake()
		{
			_cancelButton.OnClick += CancelButtonOnClick;
			_applyButton.OnClick += ApplyButtonOnClick;
		}

		private void OnDisable()
		{
			// Clearing the callback here means a later Configure call without one makes Apply only
			// close the window.
			_onApplyAction = null;
		}

		private void CancelButtonOnClick(CommonButton obj, int clickCount)
		{
			UI.Hide<ManageSkullWindow>();
		}

		private void ApplyButtonOnClick(CommonButton obj, int clickCount)
		{
			_onApplyAction?.Invoke(_item);
			UI.Hide<ManageSkullWindow>();
		}
	}
}
