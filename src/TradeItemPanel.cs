/*
 * One item row in a trade list. Initialize resolves the item records, shows the icon and rounded
 * current price, and computes the change against a reference price. It then sets an up, down or
 * equal arrow and a coloured percentage. Clicking raises OnSelected and tints the panel light
 * green; Unselect, also called on disable, clears the tint. Navigation calls are forwarded to the
 * inner button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TradeItemPanel : Navigable
    {
        [SerializeField] private Image _itemIcon;
        [SerializeField] private Image _costArrowIcon;
        [SerializeField] private Sprite _costArrowUp;
        [SerializeField] private Sprite _costArrowDown;
        [SerializeField] private Sprite _costArrowEquals;
        [SerializeField] private CommonButton _button;
        [SerializeField] private TextMeshProUGUI _price;
        [SerializeField] private TextMeshProUGUI _percentage;
        [SerializeField] private FactionPanelVisualWrapper _visualWrapper;
        [SerializeField] private ItemTooltipHandler _itemTooltipHandler;

        public float CurrentPrice { get; set; }
        public string ItemId { get; set; }

        public event Action<TradeItemPanel> OnSelected = a => { };

        public override void Select()
        {
            _button.Select();
        }
        
        public override void Diselect()
        {
            _button.Diselect();
        }

        public override void EvaluateConfirm()
        {
            _button.EvaluateConfirm();
        }

        public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            return _button.GetPointOnRectEdge(rect, dir);
        }

        public void Initialize(ItemsPrices itemsPrices, string itemId)
        {
            // The same id is read both as a composite record, whose primary record supplies the
            // base price, and as a simple record used for the icon.
            var compositeItemRecord = Data.Items.GetRecord(itemId, true) as CompositeItemRecord;
            var itemRecord = Data.Items.GetSimpleRecord<ItemRecord>(itemId, true);
            
            ItemId = itemId;
            _itemTooltipHandler.Initialize(itemId);
            _itemIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(
                itemRecord.ItemDesc,
                itemRecord.InventoryWidthSize);
            UIHelper.SetNativeSizeX100(_itemIcon);

            // The price is rounded to a whole number before it is displayed and before the change
            // is computed.
            CurrentPrice = Mathf.RoundToInt(itemsPrices.GetPrice(ItemId));
            _price.text = CurrentPrice.ToString();

            var currentPrice = CurrentPrice;
            // Without enough history, the record's base price is the reference.
            var prevPrice = ((ItemRecord)compositeItemRecord.PrimaryRecord).Price;

            if (itemsPrices.PricesHistory.TryGetValue(ItemId, out var history) && history.Count >= 2)
            {
                // With two or more history entries, the second-to-last one is the reference.
                prevPrice = history[history.Count - 2];
            }

            if (prevPrice == 0)
            {
                // A zero reference is replaced by 1 so the division is defined; a current price of
                // 5 then reads +400.00%.
                prevPrice = 1;
            }

            // Example: a current price of 110 against 100 gives 10, shown as +10.00% in green; 90
            // against 100 shows -10.00% in red.
            var percent = (currentPrice - prevPrice) / prevPrice * 100;

            // Equal prices get the equals arrow; the if/else below leaves them untouched.
            if (currentPrice == prevPrice)
            {
                _costArrowIcon.sprite = _costArrowEquals;
                _percentage.text = $"{percent:F2}%".WrapInColor(Colors.Green);
            }

            if (currentPrice > prevPrice)
            {
                _costArrowIcon.sprite = _costArrowUp;
                _percentage.text = $"+{percent:F2}%".WrapInColor(Colors.Green);
            }
            else if (currentPrice < prevPrice)
            {
                _costArrowIcon.sprite = _costArrowDown;
                _percentage.text = $"{percent:F2}%".WrapInColor(Colors.Red);
            }
            
            Localization.ActualizeFontAndSize(_price, TextContext.SmallNumbers);
            Localization.ActualizeFontAndSize(_percentage, TextContext.SmallNumbers);
            
            _visualWrapper.MakeGreen(false);
        }

        public void Unselect()
        {
            _visualWrapper.MakeGreen(false);
        }

        private void Awake()
        {
            _button.OnClick += SelectItem;
        }

        /// <summary>
        /// The owner is notified of the selection before the tint changes.
        /// </summary>
        private void SelectItem(CommonButton obj, int clickCount)
        {
            OnSelected(this);
            _visualWrapper.MakeLightGreen(false);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            Unselect();
        }
    }
}
