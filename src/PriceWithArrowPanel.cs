/*
 * Shows an item's price, shortened to thousands with a K suffix from 1000 upward. An arrow
 * compares the price with the reference price from ItemsPrices: up when higher, down when lower,
 * and the equal sprite when the two match.
 */
using MELLAFEN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class PriceWithArrowPanel : MonoBehaviour {

		[SerializeField] private TextMeshProUGUI _price = default;
		[SerializeField] private Image _costArrow = default;
		[SerializeField] private Sprite _costArrowUpSprite = default;
		[SerializeField] private Sprite _costArrowDownSprite = default;
		[SerializeField] private Sprite _costArrowEqual = default;
		
		public void Initialize(ItemsPrices itemsPrices, string itemId, float itemPrice) {
			var priceK = itemsPrices.GetPrice(itemId);	
			if (itemPrice < 1000) {
				_price.text = itemPrice.ToString();
			} else {
				// The "0.#" format keeps at most one decimal: 1500 shows as 1.5K and 12340 as
				// 12.3K.
				_price.text = (itemPrice/1000f).ToString("0.#") + "K";
			}
			Localization.ActualizeFontAndSize(_price, TextContext.SmallNumbers);
			
			if (itemPrice == priceK) {
				_costArrow.sprite = _costArrowEqual;
			} else {
				if (itemPrice > priceK) {
					_costArrow.sprite = _costArrowUpSprite;
				} else {
					// If either value is NaN, no comparison holds and the arrow keeps its previous
					// sprite.
					if (itemPrice < priceK) {
						_costArrow.sprite = _costArrowDownSprite;
					}
				}
			}
		}
	}
}
