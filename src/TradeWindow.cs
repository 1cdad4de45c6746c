/*
 * Builds a trade overview for one item id. Configure scans every station and takes a pooled panel
 * for each station that consumes the item, placed under the consumers root. It also takes one for
 * each station with a current barter receipt that produces the item, placed under the
 * manufacturers root. It then fills in the counts, the income and expense figures and the price
 * chart. Panel clicks and the close button are forwarded through the two public events. Each
 * Configure call returns the panels from the previous call to the pool before building new ones,
 * so the same window can be configured repeatedly.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class TradeWindow : MonoBehaviour, IProcessable
    {
        [SerializeField] TextMeshProUGUI _itemName;
        [SerializeField] TextMeshProUGUI _manufacturersCount;
        [SerializeField] ScrollRect _stationsScrollRect;
        /// <summary>
        /// Each group is asked for its content size at the end of Configure, and the tallest result
        /// can set the content height.
        /// </summary>
        [SerializeField] ResizableVerticalLayoutGroup[] _verticalLayoutGroups;
        [SerializeField] RectTransform _stationsContent;
        [SerializeField] RectTransform _stationsViewport;
        [SerializeField] TextMeshProUGUI _consumersCount;
        [SerializeField] TextMeshProUGUI _incomeCount;
        [SerializeField] TextMeshProUGUI _expenseCount;
        [SerializeField] Pool _tradeStationPanelsPool;
        [SerializeField] Transform _manufacturersPanelsRoot;
        [SerializeField] Transform _consumersPanelsRoot;
        [SerializeField] CommonButton _closeButton;
        [SerializeField] TradeChartBar _tradeChartBar;
        
        [Inject(false)] readonly Stations _stations;
        [Inject(false)] readonly Missions _missions;
        [Inject(false)] readonly Factions _factions;
        [Inject(false)] readonly SpaceTime _spaceTime;
        [Inject(false)] readonly ItemsPrices _itemsPrices;
        
        /// <summary>
        /// Panels currently taken from the pool. Configure unsubscribes them and returns them
        /// before rebuilding, since a reused panel still carrying the old Clicked handler would
        /// raise OnStationClicked twice.
        /// </summary>
        readonly List<TradeStationPanel> _manufacturersStationsPanels = new List<TradeStationPanel>();
        readonly List<TradeStationPanel> _consumersStationsPanels = new List<TradeStationPanel>();
        
        /// <summary>
        /// Both events start with an empty handler, so they can be raised with no subscribers and
        /// without a null check.
        /// </summary>
        public event System.Action OnManualCloseWindow = () => { };
        public event System.Action<string> OnStationClicked = (string a) => { };

        /// <summary>
        /// Processing is handed straight to the factions screen, which decides whether
        /// interruptProcessing is set.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            var factionsScreen = UI.Get<FactionsScreen>();
            factionsScreen.Process(out interruptProcessing);
        }

        public void Configure(string itemId)
        {
            // The scroll position is reset to the top here and again after the content is resized
            // at the end.
            _stationsScrollRect.normalizedPosition = Vector2.up;
            foreach (var tradeStationPanel in _manufacturersStationsPanels)
            {
                tradeStationPanel.Clicked -= StationPanelOnClicked;
                _tradeStationPanelsPool.Put(tradeStationPanel.gameObject);
            }
            foreach (var tradeStationPanel in _consumersStationsPanels)
            {
                tradeStationPanel.Clicked -= StationPanelOnClicked;
                _tradeStationPanelsPool.Put(tradeStationPanel.gameObject);
            }
            _manufacturersStationsPanels.Clear();
            _consumersStationsPanels.Clear();
            // A station can appear in both lists, because it is checked as a consumer and,
            // separately, as a manufacturer.
            foreach (var station in _stations.Values)
            {
                if (station.ConsumableItems.ContainsKey(itemId))
                {
                    var faction = _factions.Get(station.OwnerFactionId);
                    var panel = _tradeStationPanelsPool.Take().GetComponent<TradeStationPanel>();
                    panel.transform.SetParent(_consumersPanelsRoot.transform, false);
                    panel.transform.SetAsLastSibling();
                    panel.Clicked += StationPanelOnClicked;
                    panel.Initialize(_missions, _factions, _spaceTime, station, faction);
                    _consumersStationsPanels.Add(panel);
                }
                // The loop stops at the first receipt whose outputs include the item, so a station
                // gets one manufacturer panel however many of its receipts make the item.
                foreach (var receipt in station.CurrentReceipts)
                {
                    if(Data.BarterReceipts.GetRecord(receipt).OutputItems.All(t => t.ItemId != itemId)) 
                        continue;
                    var faction = _factions.Get(station.OwnerFactionId);
                    var panel = _tradeStationPanelsPool.Take().GetComponent<TradeStationPanel>();
                    panel.transform.SetParent(_manufacturersPanelsRoot.transform, false);
                    panel.transform.SetAsLastSibling();
                    panel.Clicked += StationPanelOnClicked;
                    panel.Initialize(_missions, _factions, _spaceTime, station, faction);
                    _manufacturersStationsPanels.Add(panel);
                    break;
                }

                // Chart drawing and dating sit inside the station loop, so they run only when at
                // least one station exists. The chart is left as it is when the item has no price
                // history.
                if (_itemsPrices.PricesHistory.TryGetValue(itemId, out var itemChartData))
                {
                    _tradeChartBar.DrawPriceChart(itemChartData);
                }
                
                _tradeChartBar.SetChartBarDates(_spaceTime.StartGameDate);
            }

            _itemName.text =
                FormatHelper.ColorFirstLetter(Localization.Get($"item.{itemId}.name"), Colors.White);

            _manufacturersCount.text = _manufacturersStationsPanels.Count.ToString();
            _consumersCount.text = _consumersStationsPanels.Count.ToString();

            // A missing key leaves income at zero, which shows as "0". A positive count gets a
            // plus sign, so 12 reads "+12".
            _itemsPrices.IncomeItemsCount.TryGetValue(itemId, out var income);
            if (income > 0)
                _incomeCount.text = string.Format($"+{income}");
            else
                _incomeCount.text = "0";
            // Expense follows the same rule with a minus sign: 7 reads "-7", and a zero, negative
            // or missing value shows "0".
            _itemsPrices.ExpenseItemsCount.TryGetValue(itemId, out var expense);
            if (expense > 0)
                _expenseCount.text = string.Format($"-{expense}");
            else
                _expenseCount.text = "0";
            
            Localization.ActualizeFontAndSize(_itemName, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_manufacturersCount, TextContext.NormalNumbers);
            Localization.ActualizeFontAndSize(_consumersCount, TextContext.NormalNumbers);
            Localization.ActualizeFontAndSize(_expenseCount, TextContext.NormalNumbers);
            Localization.ActualizeFontAndSize(_incomeCount, TextContext.NormalNumbers);
            
            //have to do this crutches because content size fitter is changing size of rect for current frame not next
            var newContentHeight = _stationsViewport.sizeDelta.y;
            // Height starts at the viewport height, so the content is never shorter than the
            // viewport. For example, a viewport of 400 with groups measuring 320 and 560 gives
            // 560, and groups all under 400 give 400.
            foreach (var group in _verticalLayoutGroups)
            {
                //Make sure that the second pass layout will process content minheight
                newContentHeight = Mathf.Max(newContentHeight, group.ManualCalculateContentSize());
            }
            // Only the height is replaced; the width keeps its current value.
            _stationsContent.sizeDelta = new Vector2(_stationsContent.sizeDelta.x, newContentHeight);
            _stationsScrollRect.normalizedPosition = Vector2.up;
        }

        /// <summary>
        /// Forwards the panel's string argument unchanged to OnStationClicked.
        /// </summary>
        void StationPanelOnClicked(string obj) => OnStationClicked(obj);

        void Awake()
        {
            // Subscribed once for the window's lifetime; the handler ignores the button's two
            // arguments when raising OnManualCloseWindow.
            _closeButton.OnClick += CloseButtonOnOnClick;
        }

        void CloseButtonOnOnClick(CommonButton arg1, int arg2) => OnManualCloseWindow();
    }
}
