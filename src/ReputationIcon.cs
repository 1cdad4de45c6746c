/*
 * Picks one of three reputation sprites: good above 25, neutral from the global trade-exchange
 * minimum up to 25, and bad below that minimum.
 */
using MELLAFEN;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN {
	public class ReputationIcon : MonoBehaviour {

		[SerializeField] private Image _icon = default;
		[SerializeField] private Sprite _badReputation = default;
		[SerializeField] private Sprite _neutralReputation = default;
		[SerializeField] private Sprite _goodReputation = default;
		
		public void Initialize(float reputation) {
			// Exactly 25 is not good; it shows as neutral if it reaches the trade minimum.
			if (reputation > 25f) {
				_icon.sprite = _goodReputation;
			} else {
				_icon.sprite = reputation >= Data.Global.TradeMinReputationToExchange ? _neutralReputation : _badReputation;
			}
			_icon.SetNativeSize();
		}
	}
}
