/*
 * One slot in a production queue. It is either empty, showing a plus icon that asks for a new
 * item, or it holds a ProduceOrder with its item icon, count and a cancel button. _isEmpty decides
 * how navigation (Select, Diselect, EvaluateConfirm) and clicks behave, and which hover is driven.
 * Cancelling through the button or through confirm opens a confirmation dialog, and OnCancel is
 * raised with the order only when the answer is Yes.
 */
using System;
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
	public class QueuedProductionPanel : Navigable, IPointerClickHandler {
		[SerializeField] private Image _background = default;
		[SerializeField] private Image _icon = default;
		[SerializeField] private Image _modifiedIcon = default;
		[SerializeField] private CommonButton _cancelButton = default;
		[SerializeField] private CommonHover _cancelHover = default;
		[SerializeField] private ItemTooltipHandler _itemTooltipHandler = default;
		[SerializeField] private CommonHover _commonHover = default;
		[SerializeField] private TextMeshProUGUI _produceCount = default;
		[SerializeField] private Sprite _plusSprite = default;
		[SerializeField] private Sprite _normalBgSprite = default;
		
		public event Action<ProduceOrder> OnCancel = delegate(ProduceOrder a) {  };
		public event Action SelectNewToQueue = delegate() {  };

		private bool _isEmpty = false;
		private ProduceOrder _itemProduceOrder;

		public override void Select() {
			// Empty slots highlight the whole panel, while filled slots highlight the cancel
			// button, matching what confirm does for each.
			if (_isEmpty) {
				_commonHover.OnPointerEnter(null);
			} else {
				_cancelHover.OnPointerEnter(null);
				_cancelButton.OnPointerEnter(null);
			}
		}

		public override void Diselect() {
			if (_isEmpty) {
				_commonHover.OnPointerExit(null);
			} else {
				_cancelHover.OnPointerExit(null);
				_cancelButton.OnPointerExit(null);
			}
		}

		public override void EvaluateConfirm() {
			if (_isEmpty) {
				SelectNewToQueue();
			} else {
				// Confirming on a filled slot behaves the same as clicking its cancel button.
				UI.Chain<ConfirmDialogWindow>().Invoke(v => v.Configure(CancelOptionSelected,
					"ui.dialog.confirm_cancelproduction")).Show();
			}
		}

		public void InitializeEmpty() {
			_isEmpty = true;
			_itemProduceOrder = null;
			_background.sprite = _normalBgSprite;
			_cancelHover.enabled = false;
			_icon.enabled = true;
			_icon.sprite = _plusSprite;
			_icon.SetNativeSize();
			_modifiedIcon.enabled = false;
			_produceCount.enabled = false;
			_itemTooltipHandler.enabled = false;
			_commonHover.enabled = true;
		}

		public void Initialize(ProduceOrder itemProduceOrder) {
			_isEmpty = false;
			_itemProduceOrder = itemProduceOrder;
			_background.sprite = _normalBgSprite;
			_cancelHover.enabled = true;
			_icon.enabled = true;
			_icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(Data.Items.GetRecord(itemProduceOrder.OrderId).ItemDesc);
			UIHelper.SetNativeSizeX100(_icon);
			_itemTooltipHandler.enabled = true;
			_itemTooltipHandler.Initialize(null, Data.Items.GetRecord(itemProduceOrder.OrderId));
			_commonHover.enabled = true;
			_produceCount.enabled = true;
			_produceCount.text = $"x{itemProduceOrder.Count}";
			// Orders whose id contains "_custom" show the modified marker.
			_modifiedIcon.enabled = _itemProduceOrder.OrderId.Contains("_custom");
			Localization.ActualizeFontAndSize(_produceCount);
		}

		public void OnPointerClick(PointerEventData eventData) {
			// Only empty slots react to a click on the panel itself; filled slots act through the
			// cancel button.
			if (_isEmpty) {
				SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
				SelectNewToQueue();
			}
		}

		private void Awake() {
			// Subscribed once in Awake, so calling Initialize again does not add more cancel
			// handlers.
			_cancelButton.OnClick += CancelButtonOnClick;
		}

		private void CancelButtonOnClick(CommonButton arg1, int arg2) {
			UI.Chain<ConfirmDialogWindow>().Invoke(v => v.Configure(CancelOptionSelected, "ui.dialog.confirm_cancelproduction")).Show();
		}

		private void CancelOptionSelected(ConfirmDialogWindow.Option obj) {
			if (obj == ConfirmDialogWindow.Option.Yes) {
				// Passes the order the slot holds when the answer arrives.
				OnCancel(_itemProduceOrder);
			}
		}
	}
}
