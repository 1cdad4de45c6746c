/*
 * Debug row for one item's price. Initialize reads the base price from the item's primary record
 * and fixes the localized name. Update re-reads the current price from the space game mode each
 * frame and dims the row when the price table has no entry for the item.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class SandBoxDebugItemsPricesPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _itemId;
        [SerializeField] private TextMeshProUGUI _basicPrice;
        [SerializeField] private CanvasGroup _canvasGroup;

        public string ItemId { get; private set; }
        public float BasicPrice { get; private set; }
        public int CurrentPrice { get; private set; }

        private string _localized;


        public void Initialize(string itemId)
        {
            var spaceGameMode = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            var pickupItemRecord = Data.Items.GetRecord(itemId, true) as CompositeItemRecord;
            ItemId = itemId;
            BasicPrice = ((ItemRecord)pickupItemRecord.PrimaryRecord).Price;
            // Rounded with Mathf.RoundToInt, which sends halves to the even integer, so 12.5
            // becomes 12.
            CurrentPrice = Mathf.RoundToInt(spaceGameMode.Get<ItemsPrices>().GetPrice(ItemId));
            if (Localization.HasKey($"item.{ItemId}.name"))
            {
                _localized = Localization.Get($"item.{ItemId}.name").WrapInColor(Colors.Green);
            }
            else
            {
                // Missing localization keys are shown with the raw id instead of a localized name.
                _localized = "No localization id: " + ItemId;
            }

            _basicPrice.text = string.Format("base_price: {0}", BasicPrice).WrapInColor(Colors.Green);
        }

        private void Update()
        {
            var spaceGameMode = SingletonMonoBehaviour<SpaceGameMode>.Instance;
            CurrentPrice = Mathf.RoundToInt(spaceGameMode.Get<ItemsPrices>().GetPrice(ItemId));
            _itemId.text = string.Format("(<color=#ffffff>{0}</color>)<color=#FFFEC1> {1} </color>{2}", CurrentPrice,
                ItemId, _localized);

            _canvasGroup.alpha = spaceGameMode.Get<ItemsPrices>().Prices.ContainsKey(ItemId) ? 1f : 0.5f;
        }
    }
}
