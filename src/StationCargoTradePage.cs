/*
 * Trade page for buying items held in a station's internal storage with the player's trade points
 * for the station's owning faction. `Initialize` binds the station, empties the basket and decides
 * from reputation whether buying is allowed. `Show` builds one pooled panel per item id. Panels
 * report their chosen counts into `_tradeWallet`, keyed by item id. `LateUpdate` prices that
 * basket every frame to enable the buy button and update the exchange view. Buying goes through
 * `TradeSystem`, then the basket is reset, the panels are rebuilt and `ItemsPurchased` receives
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class StationCargoTradePage : MonoBehaviour
    {
        /// <summary>
        /// The empty default handler lets `Invoke` run without a null check when nobody has
        /// subscribed.
        /// </summary>
        public event Action<List<BasePickupItem>> ItemsPurchased = a => { };

        /// <summary>
        /// Sets the `_station` that `LateUpdate` reads every frame, and scrolls the item list back
        /// to the top.
        /// </summary>
        public void Initialize(Station station)
        {
            _station = station;
            _tradeWallet.Clear();
            _scrollRect.normalizedPosition = Vector2.up;

            var faction = _factions.Get(_station.OwnerFactionId);
            _canTrade = faction.PlayerReputation >= Data.Global.TradeMinReputationToBuy;
        }

        public void Show()
        {
            InitTradePanels();
        }

        private void Awake()
        {
            _buyButton.OnClick += BuyButtonOnClick;
        }

        /// <summary>
        /// Runs every frame. The buy button is enabled only when at least one item is in the basket
        /// and the faction's trade points cover the total price.
        /// </summary>
        private void LateUpdate()
        {
            var faction = _factions.Get(_station.OwnerFactionId);
            var totalCost = TradeSystem.GetBuyPrice(_magnumProgression, _factions, _itemsPrices, _station, _tradeWallet);
            var tradeItems = _tradeWallet.Sum(t => t.Value);
            _buyButton.SetInteractable(faction.PlayerTradePoints >= totalCost && tradeItems > 0);
            _exchangeView.RefreshValue(faction.PlayerTradePoints, -totalCost);
        }

        private void BuyButtonOnClick(CommonButton arg1, int arg2)
        {
            // The basket is cleared and the panels rebuilt before `ItemsPurchased` fires, so
            // listeners see the page already showing the storage after the purchase.
            var res = TradeSystem.BuyStationItems(_magnumProgression, _factions, _itemsPrices, _statistics, _station, _tradeWallet);
            _tradeWallet.Clear();
            InitTradePanels();
            ItemsPurchased.Invoke(res);
        }

        /// <summary>
        /// Rebuilds the panels from scratch, merging stacks of the same item id. Items listed in
        /// `_station.ConsumableItems` are left out. For example, stacks of 5 and 3 of one id give a
        /// single panel with 8.
        /// </summary>
        private void InitTradePanels()
        {
            FreePanels();

            var objs = new Dictionary<string, int>();

            var faction = _factions.Get(_station.OwnerFactionId);
            var items = _station.InternalStorage.Items;
            var proxyCorpDepartment = _magnumProgression.GetDepartment<ProxyCorpDepartment>();

            foreach (var item in items)
            {
                if (_station.ConsumableItems.ContainsKey(item.Id))
                    continue;

                if (objs.ContainsKey(item.Id))
                    objs[item.Id] += item.StackCount;
                else
                    objs.Add(item.Id, (int)item.StackCount);
            }
            
            foreach (var item in objs)
            {
                var panel = AddPanel();
                // Counts still in the basket are put back on the new panels, so showing the page
                // again keeps what was chosen before.
                var tradeCount = _tradeWallet.TryGetValue(item.Key, out var trd) ? trd : 0;
                panel.Initialize(item.Key, item.Value, TradeSystem.GetItemBuyPrice(_magnumProgression, faction, _station, _itemsPrices, item.Key), tradeCount, _canTrade);
            }

            _noTradeItemsPanel.SetActive(_tradePanels.Count == 0);
            _lowReputationButton.gameObject.SetActive(!_canTrade);
            _lowReputationButton.SetInteractable(false);
            
            _buyButton.gameObject.SetActive(_canTrade);

            // When the station's faction is the proxy faction of `ProxyCorpDepartment`, -1 is
            // passed instead of the faction's extra charge.
            if (proxyCorpDepartment.ProxyFactionId == faction.Id)
                _extraChargeView.Initialize(-1f);
            else
                _extraChargeView.Initialize(TradeSystem.GetExtraCharge(faction));
        }

        /// <summary>
        /// Unsubscribing before a panel goes back to the pool stops a reused panel from calling
        /// `TradePanelOnTradeValueChanged` twice after `AddPanel` subscribes it again.
        /// </summary>
        private void FreePanels()
        {
            foreach (var panel in _tradePanels)
            {
                panel.TradeValueChanged -= TradePanelOnTradeValueChanged;
                _tradePanelsPool.Put(panel.gameObject);
            }

            _tradePanels.Clear();
        }

        private StationTradeItemPanel AddPanel()
        {
            var newPanel = _tradePanelsPool.Take().GetComponent<StationTradeItemPanel>();
            newPanel.transform.SetParent(_tradePanelsRoot, false);
            newPanel.transform.SetAsLastSibling();
            newPanel.TradeValueChanged += TradePanelOnTradeValueChanged;
            _tradePanels.Add(newPanel);
            return newPanel;
        }

        /// <summary>
        /// Ids with a zero count are removed, so the basket only holds items actually chosen and
        /// its sum is the number of items to buy.
        /// </summary>
        private void TradePanelOnTradeValueChanged(StationTradeItemPanel obj)
        {
            _tradeWallet[obj.ItemId] = obj.TradeCount;
            if (obj.TradeCount == 0)
                _tradeWallet.Remove(obj.ItemId);
        }

        [SerializeField]
        private CommonButton _buyButton;
        
        [SerializeField]
        private CommonButton _lowReputationButton;

        [SerializeField]
        private ExchangeView _exchangeView;

        [SerializeField]
        private ExtraChargeView _extraChargeView;

        [SerializeField]
        private RectTransform _tradePanelsRoot;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private GameObject _noTradeItemsPanel;

        [SerializeField]
        private Pool _tradePanelsPool;

        [Inject(false)]
        private readonly Factions _factions;

        [Inject(false)]
        private readonly ItemsPrices _itemsPrices;

        [Inject(false)]
        private readonly Statistics _statistics;

        [Inject(false)]
        private readonly MagnumProgression _magnumProgression;

        private Station _station;
        private bool _canTrade;

        private List<StationTradeItemPanel> _tradePanels = new List<StationTradeItemPanel>();
        private Dictionary<string, int> _tradeWallet = new Dictionary<string, int>();
    }
}
