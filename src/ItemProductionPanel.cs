/*
 * Shows one production line. It holds the running order, with its icon, count, remaining time and
 * progress bar. Up to three queued orders appear in QueuedProductionPanel slots, plus one empty
 * slot for queuing another order. Initialize fills the line from an ordered list whose first entry
 * is the running order; an empty list falls back to InitializeEmpty, which shows a plus icon that
 * starts production. Clicks, navigation confirm and child panel events become OnStartProduction,
 * OnCancelProduction and OnCancelQueuedProduction, each carrying the line index; cancelling the
 * running order asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN;

public class ItemProductionPanel : Navigable, IPointerClickHandler, IEventSystemHandler
{
	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Image _modifiedIcon;

	[SerializeField]
	private CommonButton _cancelButton;

	[SerializeField]
	private CommonHover _commonHover;

	[SerializeField]
	private CommonHover _cancelHover;

	[SerializeField]
	private ItemTooltipHandler _itemTooltipHandler;

	[SerializeField]
	private TextMeshProUGUI _caption;

	[SerializeField]
	private TextMeshProUGUI _produceCount;

	[SerializeField]
	private Sprite _plusSprite;

	[SerializeField]
	private GameObject _bar;

	[SerializeField]
	private Image _barFilled;

	[SerializeField]
	private List<QueuedProductionPanel> _queuedProdPanels;

	/// <summary>
	/// Index of this line, passed with every event so the listener knows which line to act on.
	/// </summary>
	private int _lineIndex;

	/// <summary>
	/// True after InitializeEmpty. It switches hover, confirm and click between the
	/// start-production behaviour and the cancel behaviour.
	/// </summary>
	private bool _isEmpty;

	private ProduceOrder _itemProduceOrder;

	public event Action<int> OnStartProduction = delegate
	{
	};

	public event Action<int> OnCancelProduction = delegate
	{
	};

	public event Action<int, ProduceOrder> OnCancelQueuedProduction = delegate
	{
	};

	public override void Select()
	{
		if (_isEmpty)
		{
			_commonHover.OnPointerEnter(null);
			return;
		}
		_cancelHover.OnPointerEnter(null);
		_cancelButton.OnPointerEnter(null);
		_itemTooltipHandler.OnPointerEnter(null);
	}

	public override void Diselect()
	{
		if (_isEmpty)
		{
			_commonHover.OnPointerExit(null);
			return;
		}
		_cancelHover.OnPointerExit(null);
		_cancelButton.OnPointerExit(null);
		_itemTooltipHandler.OnPointerExit(null);
	}

	public override void EvaluateConfirm()
	{
		// On an empty line, confirm starts production directly; otherwise it asks before
		// cancelling the running order.
		if (_isEmpty)
		{
			OnStartProduction(_lineIndex);
		}
		else
		{
			UI.Chain<ConfirmDialogWindow>().Invoke(delegate(ConfirmDialogWindow v)
			{
				v.Configure(CancelOptionSelected, "ui.dialog.confirm_cancelproduction");
			}).Show();
		}
	}

	public void Initialize(int lineIndex, List<ProduceOrder> itemProduceOrders, int maxQueue, DateTime now)
	{
		_isEmpty = false;
		_lineIndex = lineIndex;
		_itemProduceOrder = null;
		_cancelButton.gameObject.SetActive(value: false);
		_cancelHover.enabled = true;
		// Ends up equal to the number of orders and is used below to find the first unused queued
		// panel.
		int num = 0;
		// All queued panels are hidden first so panels left over from a longer previous list do
		// not stay visible.
		foreach (QueuedProductionPanel queuedProdPanel in _queuedProdPanels)
		{
			queuedProdPanel.gameObject.SetActive(value: false);
		}
		// Entry 0 is the running order, and entries 1 to 3 go to queued panels 0 to 2. Entries
		// past index 3 are not shown.
		for (int i = 0; i < itemProduceOrders.Count; i++)
		{
			num++;
			ProduceOrder produceOrder = itemProduceOrders[i];
			switch (i)
			{
			case 0:
				_itemProduceOrder = produceOrder;
				break;
			case 1:
				_queuedProdPanels[i - 1].Initialize(produceOrder);
				_queuedProdPanels[i - 1].gameObject.SetActive(value: true);
				break;
			case 2:
				_queuedProdPanels[i - 1].Initialize(produceOrder);
				_queuedProdPanels[i - 1].gameObject.SetActive(value: true);
				break;
			case 3:
				_queuedProdPanels[i - 1].Initialize(produceOrder);
				_queuedProdPanels[i - 1].gameObject.SetActive(value: true);
				break;
			}
		}
		if (_itemProduceOrder != null)
		{
			_icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(Data.Items.GetRecord(_itemProduceOrder.OrderId).ItemDesc, 1);
			UIHelper.SetNativeSizeX100(_icon);
			_itemTooltipHandler.enabled = true;
			_itemTooltipHandler.Initialize(null, Data.Items.GetRecord(_itemProduceOrder.OrderId));
			_produceCount.enabled = true;
			_produceCount.text = $"x{_itemProduceOrder.Count}";
			_produceCount.color = Colors.White;
			Localization.ActualizeFontAndSize(_produceCount);
			TimeSpan timeSpan = _itemProduceOrder.FinishTime - now;
			TimeSpan timeSpan2 = _itemProduceOrder.FinishTime - _itemProduceOrder.StartTime;
			// Progress fraction of the running order: with a 40-hour order and 30 hours left, the
			// bar is 1 - 30/40 = 0.25 filled.
			double value = 1.0 - timeSpan.TotalMinutes / timeSpan2.TotalMinutes;
			_caption.text = FormatHelper.ToLocalizedDaysAndHours(timeSpan.TotalHours);
			_caption.color = Colors.White;
			Localization.ActualizeFontAndSize(_caption, TextContext.ButtonCaption);
			// Orders whose id contains "_custom" get the modified-item icon.
			_modifiedIcon.enabled = _itemProduceOrder.OrderId.Contains("_custom");
			_bar.SetActive(value: true);
			_barFilled.fillAmount = (float)value;
			// Opens one "add to queue" slot right after the last queued order if the queue limit
			// allows. With 2 orders and maxQueue 3, j starts at 1 and panel 1 is shown empty.
			// Slots at or beyond maxQueue are hidden instead.
			for (int j = num - 1; j < _queuedProdPanels.Count; j++)
			{
				if (j >= maxQueue)
				{
					_queuedProdPanels[j].gameObject.SetActive(value: false);
					continue;
				}
				_queuedProdPanels[j].gameObject.SetActive(value: true);
				_queuedProdPanels[j].InitializeEmpty();
				break;
			}
		}
		else
		{
			InitializeEmpty(lineIndex);
		}
	}

	/// <summary>
	/// Resets the panel to an empty line: plus icon and "empty slot" caption, with no count, bar,
	/// tooltip or queued panels, and the cancel hover switched off.
	/// </summary>
	public void InitializeEmpty(int lineIndex)
	{
		_lineIndex = lineIndex;
		_isEmpty = true;
		_itemProduceOrder = null;
		_cancelButton.gameObject.SetActive(value: false);
		_cancelHover.enabled = false;
		_icon.sprite = _plusSprite;
		_icon.SetNativeSize();
		_caption.text = Localization.Get("ui.label.emptyslot").ToUpper();
		_caption.color = Colors.DarkGreen;
		_produceCount.enabled = false;
		_modifiedIcon.enabled = false;
		_itemTooltipHandler.enabled = false;
		foreach (QueuedProductionPanel queuedProdPanel in _queuedProdPanels)
		{
			queuedProdPanel.gameObject.SetActive(value: false);
		}
		Localization.ActualizeFontAndSize(_caption, TextContext.ButtonCaption);
		_bar.SetActive(value: false);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_isEmpty)
		{
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			OnStartProduction(_lineIndex);
		}
	}

	private void Awake()
	{
		// Subscribed once in Awake. Each queued panel forwards its requests through these handlers
		// with this line's index.
		_cancelButton.OnClick += CancelButtonOnClick;
		foreach (QueuedProductionPanel queuedProdPanel in _queuedProdPanels)
		{
			queuedProdPanel.SelectNewToQueue += PanelOnSelectNewToQueue;
			queuedProdPanel.OnCancel += PanelOnCancel;
		}
	}

	private void CancelButtonOnClick(CommonButton arg1, int arg2)
	{
		UI.Chain<ConfirmDialogWindow>().Invoke(delegate(ConfirmDialogWindow v)
		{
			v.Configure(CancelOptionSelected, "ui.dialog.confirm_cancelproduction");
		}).Show();
	}

	private void CancelOptionSelected(ConfirmDialogWindow.Option obj)
	{
		// Only an explicit Yes cancels; any other option leaves the order running.
		if (obj == ConfirmDialogWindow.Option.Yes)
		{
			OnCancelProduction(_lineIndex);
		}
	}

	private void PanelOnSelectNewToQueue()
	{
		OnStartProduction(_lineIndex);
	}

	private void PanelOnCancel(ProduceOrder obj)
	{
		OnCancelQueuedProduction(_lineIndex, obj);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Cleared on disable; Initialize sets it again before the panel is reused.
		_itemProduceOrder = null;
	}
}
