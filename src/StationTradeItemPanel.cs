/*
 * Shows one tradeable item stack (icon, tooltip, owned count and price) with decrease and increase
 * buttons that choose how many items to trade. TradeCount is clamped to the range 0 to ItemsCount
 * at initialization and after every click or hold step. Each change refreshes the label and
 * buttons and raises TradeValueChanged with this panel. When trading is unavailable the trade
 * block is hidden, but TradeCount still holds its clamped starting value.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class StationTradeItemPanel : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.UI.Image _icon;
        [SerializeField]
        private ItemTooltipHandler _itemTooltipHandler;
        [SerializeField]
        private TMPro.TextMeshProUGUI _itemsCount;
        [SerializeField]
        private TMPro.TextMeshProUGUI _tradeStep;
        [SerializeField]
        private TMPro.TextMeshProUGUI _price;
        [SerializeField]
        private GameObject _tradeBlock;
        [SerializeField]
        private HoldButton _decreaseButton;
        [SerializeField]
        private HoldButton _increaseButton;

        /// <summary>
        /// The empty default handler lets the event be raised even when nothing has subscribed.
        /// </summary>
        public event Action<StationTradeItemPanel> TradeValueChanged = a => { };

        public string ItemId { get; private set; }
        public int ItemsCount { get; private set; } 
        public int TradeCount { get; private set; }

        public void Initialize(string itemId, int count, int price, int tradeCount, bool tradingAvailable)
        {
            ItemId = itemId;
            ItemsCount = count;
            // For example, with a count of 5, a requested trade of 8 becomes 5 and a requested
            // trade of -2 becomes 0.
            TradeCount = Mathf.Clamp(tradeCount, 0, ItemsCount);
            var item = Data.Items.GetRecord(itemId, true);
            _icon.sprite = ItemFactory.Instance.ResolveIcon(item.ItemDesc);
            _icon.SetNativeSizeX100();
            _itemTooltipHandler.Initialize(itemId);
            _itemsCount.text = count.ToString();
            Localization.ActualizeFontAndSize(_itemsCount, TextContext.None);
            _price.text = price.ToString();
            Localization.ActualizeFontAndSize(_price, TextContext.None);
            // Runs after ItemsCount and TradeCount are set, because the button states depend on
            // both.
            RefreshTradeValue();
            _tradeBlock.SetActive(tradingAvailable);
        }

        private void Awake()
        {
            _decreaseButton.OnClick += DecreaseButtonOnClick;
            _decreaseButton.OnHold += DecreaseButtonOnHold;
            _increaseButton.OnClick += IncreaseButtonOnClick;
            _increaseButton.OnHold += IncreaseButtonOnHold;
        }

        private void IncreaseButtonOnClick(CommonButton arg1, int arg2)
        {
            // Each click moves the value by one. At a bound the value stays the same, but the
            // event is still raised.
            TradeCount = Mathf.Clamp(TradeCount + 1, 0, ItemsCount);
            RefreshTradeValue();
            TradeValueChanged(this);
        }

        private void DecreaseButtonOnClick(CommonButton arg1, int arg2)
        {
            TradeCount = Mathf.Clamp(TradeCount - 1, 0, ItemsCount);
            RefreshTradeValue();
            TradeValueChanged(this);
        }

        private void IncreaseButtonOnHold(int obj)
        {
            // Each hold step adds at most 25. For example, TradeCount 10, step 40 and ItemsCount
            // 30 give 10 + 25 = 35, which is clamped to 30.
            TradeCount = Mathf.Clamp(TradeCount + Mathf.Min(obj, 25), 0, ItemsCount);
            RefreshTradeValue();
            TradeValueChanged(this);
        }

        private void DecreaseButtonOnHold(int obj)
        {
            // Each hold step subtracts at most 25. For example, TradeCount 10 and step 3 give 7,
            // and step 40 gives -15, which is clamped to 0.
            TradeCount = Mathf.Clamp(TradeCount - Mathf.Min(obj, 25), 0, ItemsCount);
            RefreshTradeValue();
            TradeValueChanged(this);
        }

        private void RefreshTradeValue()
        {
            _tradeStep.text = TradeCount.ToString();
            // A trade count of zero is shown in green, and any other value in white.
            _tradeStep.color = TradeCount == 0 ? Colors.Green : Colors.White;
            Localization.ActualizeFontAndSize(_tradeStep, TextContext.None);
            // Decrease is disabled at 0 and increase is disabled at the full count, so with
            // ItemsCount 0 both buttons are disabled.
            _decreaseButton.SetInteractable(TradeCount > 0);
            _increaseButton.SetInteractable(TradeCount != ItemsCount);
        }
    }
}
