/*
 * Shows one price line of a project: the item's icon, the required count and an item tooltip, with
 * the icon and text tinted red when available is false.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace MELLAFEN{
    public class MagnumProjectPricePanel : MonoBehaviour
    {
        [ SerializeField ] Image _icon;
        [ SerializeField ] TextMeshProUGUI _price;
        [ SerializeField ] ItemTooltipHandler _itemTooltipHandler;

        public void Initialize( String itemId, int count, bool available ) {

            this._icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon( Data.Items.GetRecord( itemId ).ItemDesc );
            UIHelper.SetNativeSizeX100( this._icon );
            this._icon.color  = available ? Color.white : Color.red;
            this._price.color = available ? Colors.White : Colors.LightRed;
            this._price.text  = count.ToString();
            this._itemTooltipHandler.Initialize( itemId );
        }
    }

}
