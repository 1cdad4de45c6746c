/*
 * Station stash page where the player moves items between the active ship storage and the station
 * stash, and sells or exchanges the stash contents with the owning faction. `Initialize` binds the
 * station and an `IStationExchangeHelper`, and decides from reputation whether selling is allowed.
 * `Show` fills the item grid from the stash. `Update` recalculates every button state each frame.
 * The transfer buttons only raise events for outside code to act on. The sell and exchange buttons
 * call `TradeSystem.SellItems`, grant the quest-item reputation reward when it applies, and raise
 * `ItemsExchanged`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
    public class StationExchangePage : MonoBehaviour
    {
        /// <summary>
        /// The empty default handlers let the click handlers call `Invoke` without null checks.
        /// </summary>
        public event Action<List<BasePickupItem>> ItemsExchanged = a => { };
        public event Action<List<BasePickupItem>> TransferItemsFromStation = a => { };
        public event Action TransferItemsToStation = () => { };

        /// <summary>
        /// `_exchangeHelper` and `_station` must be set here before `Show` or `Update` run, because
        /// `RefreshTradeButtonsStatus` reads both.
        /// </summary>
        public void Initialize(Station station, IStationExchangeHelper exchangeHelper)
        {
            _station = station;
            _exchangeHelper = exchangeHelper;

            var faction = _factions.Get(station.OwnerFactionId);
            _canSell = faction.PlayerReputation >= Data.Global.TradeMinReputationToSell;
        }

        public void Show()
        {
            _stationItemGrid.Initialize(_station.Stash);
            _stationItemGrid.InitFakeGrid(8, 4);
            RefreshTradeButtonsStatus();
        }

        public void RefreshView()
        {
            _stationItemGrid.Initialize(_station.Stash);
        }

        private void Awake()
        {
            _transferFromCargoButton.OnClick += TransferFromStationCargoButtonOnClick;
            _transferToCargoButton.OnClick += TransferToStationCargoButtonOnClick;
            _exchangeButton.OnClick += ExchangeButtonOnClick;
            _sellButton.OnClick += SellButtonOnOnClick;
        }

        private void Update()
        {
            RefreshTradeButtonsStatus();
        }
        
        /// <summary>
        /// Sets which buttons are shown and enabled, and the trade value shown, from the current
        /// storage contents, faction and prices.
        /// </summary>
        private void RefreshTradeButtonsStatus()
        {
            var faction = _factions.Get(_station.OwnerFactionId);
           
            var anyItemForTrade = false;
            // The to-station transfer is enabled by the first item that `TradeSystem.IsValidItem`
            // accepts for this faction and station. While the active storage is the recycling
            // storage and recycling runs, the loop breaks on its first item, so the button stays
            // disabled.
            foreach (var item in _exchangeHelper.ActiveStorage.Items)
            {
                // do not allow to transfer items while recycling in progross
                if (_exchangeHelper.ActiveStorage == _magnumCargo.RecyclingStorage && _magnumCargo.RecyclingInProgress)
                    break;

                if (!TradeSystem.IsValidItem(faction, _station, item.Id))
                    continue;

                anyItemForTrade = true;
                break;
            }

            _transferToCargoButton.SetInteractable(anyItemForTrade);
            // The from-station transfer is enabled only while the stash holds something.
            _transferFromCargoButton.SetInteractable(!_station.Stash.Empty);

            // dirty hack for sprite refresh
            if (_prevStoreEmpty != _station.Stash.Empty)
                _transferFromCargoButton.background.sprite =
                    _station.Stash.Empty ? _transferFromCargoButton.pressedBgSprite : _transferFromCargoButton.normalBgSprite;
            // Remembering the last emptiness state means the sprite changes only on a transition.
            // `_prevStoreEmpty` starts false, so an empty stash swaps to the pressed sprite on the
            // first refresh.
            _prevStoreEmpty = _station.Stash.Empty;
            
            var proxyCorpDepartment = _magnumProgression.GetDepartment<ProxyCorpDepartment>();
            var containsTutorialItem = _station.Stash.ContainsItem(Data.Global.TutorialAncomQuestItemId);
            // The stash's sell price is rounded to whole points. `sellPriceBonus` records whether
            // it was positive before the proxy-faction case sets the value to 0.
            var sellPriceWithoutBonus = Mathf.RoundToInt(TradeSystem.GetSellPrice(_magnumProgression, _factions, _itemsPrices, _station, _difficulty, true));
            var sellPriceBonus = sellPriceWithoutBonus > 0;
            // For the proxy faction the exchange view shows a sell value of 0, but the sell button
            // further down still counts a positive price through `sellPriceBonus`.
            if (proxyCorpDepartment.ProxyFactionId == faction.Id)
            {
                sellPriceWithoutBonus = 0;
            }
            
            _exchangeView.RefreshValue(faction.PlayerTradePoints, sellPriceWithoutBonus);
            
            
            // With enough reputation only the sell button is shown. Otherwise only the exchange
            // button is.
            if (_canSell)
            {
                _sellButton.gameObject.SetActive(true);
                _exchangeButton.gameObject.SetActive(false);
                _sellButton.SetInteractable(containsTutorialItem || sellPriceWithoutBonus > 0 || (proxyCorpDepartment.ProxyFactionId == faction.Id && sellPriceBonus));
            }
            else
            {
                _sellButton.gameObject.SetActive(false);
                _exchangeButton.gameObject.SetActive(true);
                var canSellNow = containsTutorialItem || sellPriceWithoutBonus > 0;
                var minItemPriceOnStation = TradeSystem.GetMinItemPriceOnStation(_magnumProgression, _itemsPrices, faction, _station);
                // The comparison is strict and needs a positive minimum. With 100 points and a
                // cheapest station item of 100, `canExchangeAnything` is false.
                var canExchangeAnything = faction.PlayerTradePoints > minItemPriceOnStation && minItemPriceOnStation > 0;
                _exchangeButton.SetInteractable(canSellNow || canExchangeAnything);
            }
        }

        private void TransferFromStationCargoButtonOnClick(CommonButton obj, int clickCount)
        {
            // Listeners get a new list holding the stash's items at click time, not the stash's
            // own list.
            var items = new List<BasePickupItem>(_station.Stash.Items);
            TransferItemsFromStation.Invoke(items);
        }

        private void TransferToStationCargoButtonOnClick(CommonButton obj, int clickCount)
        {
            TransferItemsToStation.Invoke();
        }

        private void ExchangeButtonOnClick(CommonButton obj, int clickCount)
        {
            var cargoItems = new List<BasePickupItem>();
            // Passes true where the sell handler passes false. `cargoItems` starts empty and is
            // handed to `ItemsExchanged` after `SellItems` has had it.
            TradeSystem.SellItems(_magnumProgression, _factions, _itemsPrices, _statistics, _station, cargoItems, _station.Stash, _difficulty, true, 0, out var tutorialItemSold);
            if (tutorialItemSold)
            {
                _factions.Get(_station.OwnerFactionId).PlayerReputation += Data.Global.AncomDataReputationReward;
                _storyTriggers.Pass($"quest_AncomData_{_station.OwnerFactionId}");
            }

            ItemsExchanged.Invoke(cargoItems);
        }

        private void SellButtonOnOnClick(CommonButton arg1, int arg2)
        {
            var cargoItems = new List<BasePickupItem>();
            // When the quest item is sold, this handler also passes "AnComData_Received", on top
            // of the faction-specific quest trigger the exchange handler passes.
            TradeSystem.SellItems(_magnumProgression, _factions, _itemsPrices, _statistics, _station, cargoItems, _station.Stash, _difficulty, false, 0, out var tutorialItemSold);
            if (tutorialItemSold)
            {
                _factions.Get(_station.OwnerFactionId).PlayerReputation += Data.Global.AncomDataReputationReward;
                _storyTriggers.Pass("AnComData_Received");
                _storyTriggers.Pass($"quest_AncomData_{_station.OwnerFactionId}");
            }
            
            ItemsExchanged.Invoke(cargoItems);
        }

        [SerializeField]
        private CommonButton _transferFromCargoButton;
        
        [SerializeField]
        private CommonButton _transferToCargoButton;

        [SerializeField]
        private CommonButton _exchangeButton;
        
        [SerializeField]
        private CommonButton _sellButton;

        [SerializeField]
        private ExchangeView _exchangeView;

        [SerializeField]
        private ItemGrid _stationItemGrid;

        [Inject(false)]
        private readonly Factions _factions;

        [Inject(false)]
        private readonly MagnumCargo _magnumCargo;

        [Inject(false)]
        private readonly ItemsPrices _itemsPrices;

        [Inject(false)]
        private readonly Statistics _statistics;

        [Inject(false)]
        private readonly Difficulty _difficulty;
        
        [Inject(false)]
        private readonly MagnumProgression _magnumProgression;

        [Inject(false)]
        private readonly StoryTriggers _storyTriggers;

        private Station _station;
        private bool _prevStoreEmpty;
        private IStationExchangeHelper _exchangeHelper;
        private bool _canSell;
    }
}
