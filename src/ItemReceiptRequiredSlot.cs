/*
 * Displays one required ingredient unit as an item icon, tinted white when it is available in
 * cargo or red when it is missing, with the item's tooltip attached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

public class ItemReceiptRequiredSlot : MonoBehaviour
{
	[SerializeField]
	private Image _icon;

	[SerializeField]
	private ItemTooltipHandler _itemTooltipHandler;

	public void Initialize(string itemId, bool available)
	{
		_icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(Data.Items.GetRecord(itemId).ItemDesc, 1);
		_icon.color = (available ? Color.white : Color.red);
		UIHelper.SetNativeSizeX100(_icon);
		_itemTooltipHandler.Initialize(null, Data.Items.GetRecord(itemId));
	}
}
