/*
 * Shows one production recipe. It displays the output icon, using the modified project version
 * when one exists, and the craft time scaled by difficulty. A row of slots holds one slot per
 * required unit, each marked available or missing against the ship cargo. HasCompsToCraft,
 * computed during Initialize, gates the selection border, hover, click and confirm, which raise
 * OnStartProduction with this panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN;

public class ItemReceiptPanel : Navigable, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
	[SerializeField]
	private Image _border;

	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Image _modifiedIcon;

	[SerializeField]
	private ItemTooltipHandler _itemTooltipHandler;

	[SerializeField]
	private TextMeshProUGUI _produceDate;

	[SerializeField]
	private ItemReceiptRequiredSlot[] _requiredSlots;

	/// <summary>
	/// Static scratch buffers shared by every panel. They are cleared at the start and end of each
	/// RefreshComponentsAvailable call and hold data only during one call.
	/// </summary>
	private static Dictionary<string, int> _itemsCache = new Dictionary<string, int>();

	private static List<string> _receiptsCache = new List<string>();

	private bool _isSelected;

	public ItemProduceReceipt Receipt { get; private set; }

	public bool HasCompsToCraft { get; private set; }

	public event Action<ItemReceiptPanel> OnStartProduction = delegate
	{
	};

	public override void Select()
	{
		_border.gameObject.SetActive(value: true);
		_itemTooltipHandler.OnPointerEnter(null);
	}

	public override void Diselect()
	{
		_border.gameObject.SetActive(value: false);
		_itemTooltipHandler.OnPointerExit(null);
	}

	public override void EvaluateConfirm()
	{
		if (HasCompsToCraft)
		{
			OnStartProduction(this);
		}
	}

	public void Initialize(MagnumCargo magnumCargo, MagnumProgression magnumSpaceship, MagnumProjects projects, ItemProduceReceipt receipt, Difficulty difficulty)
	{
		Receipt = receipt;
		_border.gameObject.SetActive(value: false);
		_isSelected = false;
		MagnumProject withModifications = projects.GetWithModifications(receipt.OutputItem);
		// The modified project's custom record id replaces the recipe's output id for the icon and
		// the tooltip.
		string text = ((withModifications != null) ? withModifications.CustomRecord.Id : receipt.OutputItem);
		_icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(Data.Items.GetRecord(text).ItemDesc, 1);
		UIHelper.SetNativeSizeX100(_icon);
		_modifiedIcon.enabled = withModifications != null;
		_itemTooltipHandler.Initialize(null, Data.Items.GetRecord(text));
		float produceTimeBonus = magnumSpaceship.ProdlineProduceSpeedBonus;
		// Hours are offset by the speed bonus, divided by the difficulty's crafting-time factor,
		// kept at least 1 and truncated. For example, 10 hours, bonus -2 and factor 2 give (8 *
		// 0.5) = 4.
		int num = (int)Mathf.Max((receipt.ProduceTimeInHours + produceTimeBonus) * (1f / difficulty.Preset.MagnumCraftingTime), 1f);
		_produceDate.text = FormatHelper.ToLocalizedDaysAndHours(num);
		Localization.ActualizeFontAndSize(_produceDate, TextContext.ButtonCaption);
		RefreshComponentsAvailable(magnumCargo);
	}

	public void MakeSelected(bool val)
	{
		// Selecting needs craftable components, while deselecting always goes through.
		if (HasCompsToCraft || !val)
		{
			_isSelected = val;
			_border.gameObject.SetActive(_isSelected);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (HasCompsToCraft)
		{
			_border.gameObject.SetActive(value: true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (HasCompsToCraft)
		{
			// On exit the border falls back to the selection state rather than simply hiding.
			_border.gameObject.SetActive(_isSelected);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (HasCompsToCraft)
		{
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			OnStartProduction(this);
		}
	}

	private void RefreshComponentsAvailable(MagnumCargo magnumCargo)
	{
		_itemsCache.Clear();
		_receiptsCache.Clear();
		HasCompsToCraft = true;
		foreach (ItemQuantity requiredItem in Receipt.RequiredItems)
		{
			// Sums the stack counts of every matching item across all cargo storages, once per
			// distinct item id.
			int num = 0;
			if (!_itemsCache.ContainsKey(requiredItem.ItemId))
			{
				foreach (ItemStorage item in magnumCargo.ShipCargo)
				{
					foreach (BasePickupItem item2 in item.Items)
					{
						if (item2.Id.Equals(requiredItem.ItemId))
						{
							num += item2.StackCount;
						}
					}
				}
				_itemsCache.Add(requiredItem.ItemId, num);
			}
			// Expands each requirement into one entry per unit so that each unit gets its own
			// slot.
			for (int i = 0; i < requiredItem.Count; i++)
			{
				_receiptsCache.Add(requiredItem.ItemId);
			}
		}
		for (int j = 0; j < _requiredSlots.Length; j++)
		{
			if (j < _receiptsCache.Count)
			{
				bool available = false;
				string text = _receiptsCache[j];
				// Each slot uses up one unit of the counted stock. If 3 units of an item are
				// needed and cargo holds 2, two slots are available and one is missing, which sets
				// HasCompsToCraft to false.
				if (_itemsCache.TryGetValue(text, out var value) && value > 0)
				{
					available = true;
					_itemsCache[text]--;
				}
				if (!available)
				{
					HasCompsToCraft = false;
				}
				_requiredSlots[j].Initialize(text, available);
				_requiredSlots[j].gameObject.SetActive(value: true);
			}
			else
			{
				// Slots beyond the number of required units are hidden.
				_requiredSlots[j].gameObject.SetActive(value: false);
			}
		}
		_itemsCache.Clear();
	}
}
