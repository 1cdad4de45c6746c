/*
 * Runs the station trade screen, with an exchange-area page and a station-cargo page shown as
 * tabs. Configure must run first: it stores the station, resets the item factory's stack and
 * durability settings, normalizes every ship cargo storage and the recycling storage, then sets up
 * both pages and tabs. Items moving to the station go through
 * `_station.Stash.ExpandHeightAndPutItem`. Items moving to the ship go through
 * `MagnumCargoSystem.AddCargo` into `_activeShipCargo`. Every move ends with RefreshView. Awake
 * wires button and page events once, and OnDisable removes the tabs so the next Configure builds
 * them again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class FastTradeScreen : ScreenWithShipCargo, IStationExchangeHelper
    {
        private const string TUTORIAL_QUEST_ITEM = "quest_AncomData";
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private LocalizableLabel _caption;
        [SerializeField] private ItemTabsView _stationTabsView;

        [SubInject] [SerializeField] private StationCargoTradePage _cargoTradePage;
        [SubInject] [SerializeField] private StationExchangePage _exchangePage;

        private Station _station;

        /// <summary>
        /// Exposes the inherited active ship storage; Configure hands `this` to the exchange page
        /// as its IStationExchangeHelper.
        /// </summary>
        public ItemStorage ActiveStorage
        {
            get { return _activeShipCargo; }
        }

        /// <summary>
        /// Returning true fits Configure clearing `_merc`, since the screen runs with no merc
        /// selected.
        /// </summary>
        protected override bool AllowClickWithoutMerc
        {
            get { return true; }
        }

        public void Configure(Station station)
        {
            _station = station;
            _merc = null;
            // Neutral factory settings (stack bonus 0, both durability multipliers 1) are set
            // before the Fix calls below walk each ship cargo storage and the recycling storage.
            ItemFactory.Instance.SetConsumablesStackBonus(0);
            ItemFactory.Instance.SetWeaponDurabilityMult(1f);
            ItemFactory.Instance.SetArmorDurabilityMult(1f);
            foreach (var storage in _magnumCargo.ShipCargo)
            {
                ItemInteractionSystem.FixStacksCount(storage);
                ItemInteractionSystem.FixItemDurability(storage);
            }

            ItemInteractionSystem.FixStacksCount(_magnumCargo.RecyclingStorage);
            ItemInteractionSystem.FixItemDurability(_magnumCargo.RecyclingStorage);
            // The parameterless base setup runs after storages are normalized and before pages and
            // tabs are built.
            Configure();

            _cargoTradePage.Initialize(_station);
            _exchangePage.Initialize(_station, this);

            // The exchange tab is added before the cargo tab, so it is the first tab when
            // SelectAndShowFirstTab runs.
            _stationTabsView.AddTab(this, _exchangePage, TabType.ExchangeArea);
            _stationTabsView.AddTab(this, _cargoTradePage, TabType.StationCargo);
            _stationTabsView.SelectAndShowFirstTab();
        }

        /// <summary>
        /// Hiding a tab only deactivates its page; showing it also swaps the caption key and calls
        /// the page's Show. Other tab types fall through to the base screen.
        /// </summary>
        public override void Refresh(bool show, ItemTab tab)
        {
            if (tab.TabType == TabType.ExchangeArea)
            {
                _exchangePage.gameObject.SetActive(show);
                if (show)
                {
                    _caption.ChangeLabel("ui.caption.exchangearea");
                    _exchangePage.Show();
                }
            }
            else if (tab.TabType == TabType.StationCargo)
            {
                _cargoTradePage.gameObject.SetActive(show);
                if (show)
                {
                    _caption.ChangeLabel("ui.caption.stationcargo");
                    _cargoTradePage.Show();
                }
            }
            else
            {
                base.Refresh(show, tab);
            }
        }

        /// <summary>
        /// The exchange page is redrawn only while its object is active, so a hidden page is not
        /// refreshed.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();
            if (_exchangePage.gameObject.activeSelf)
            {
                _exchangePage.RefreshView();
            }
        }



        /// <summary>
        /// A drop on the exchange tab always lands in the station stash and reports success. A drop
        /// on the station-cargo tab is refused with false, and other tabs use the base rule.
        /// </summary>
        public override bool DropItemInTab(BasePickupItem item, ItemTab tab)
        {
            if (tab.TabType == TabType.ExchangeArea)
            {
                _station.Stash.ExpandHeightAndPutItem(item);
                RefreshView();
                return true;
            }
            else if (tab.TabType == TabType.StationCargo)
            {
                return false;
            }
            return base.DropItemInTab(item, tab);
        }



        protected override void Awake()
        {
            base.Awake();
            _backButton.OnClick += BackButtonOnClick;
            _cargoTradePage.ItemsPurchased += CargoTradePageOnItemsPurchased;
            _exchangePage.ItemsExchanged += ExchangePageOnItemsExchanged;
            _exchangePage.TransferItemsFromStation += ExchangePageOnTransferItemsFromStation;
            _exchangePage.TransferItemsToStation += ExchangePageOnTransferItemsToStation;
        }

        /// <summary>
        /// Clearing tabs here keeps the AddTab calls in the next Configure from stacking onto old
        /// ones.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _stationTabsView.RemoveTabs();
        }

        /// <summary>
        /// Ctrl-click does nothing while the cargo trade page is visible. Otherwise it swaps sides:
        /// station-cargo items go to the ship, and anything else goes to the stash.
        /// </summary>
        protected override void DragControllerControlClickCallback(ItemSlot obj)
        {
            if (_cargoTradePage.gameObject.activeSelf)
            {
                return;
            }
            if (obj.Item.Storage.Source == ItemStorageSource.StationCargo)
            {
                // The item is held in a local and removed from its station storage before
                // AddCargo, so it is not kept by both storages.
                var item = obj.Item;
                obj.Item.Storage.Remove(obj.Item);
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo);
            }
            else
            {
                _station.Stash.ExpandHeightAndPutItem(obj.Item);
            }

            RefreshView();
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.BackToDefault();
        }

        private void CargoTradePageOnItemsPurchased(List<BasePickupItem> items)
        {
            foreach (var item in items)
            {
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo);
            }
            RefreshView();
        }

        private void ExchangePageOnItemsExchanged(List<BasePickupItem> items)
        {
            foreach (var item in items)
            {
                _station.Stash.ExpandHeightAndPutItem(item);
            }
            RefreshView();
        }

        private void ExchangePageOnTransferItemsFromStation(List<BasePickupItem> items)
        {
            foreach (var item in items)
            {
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo);
            }
            RefreshView();
        }

        /// <summary>
        /// Moves every item in the active ship storage that TradeSystem accepts for this station's
        /// owner faction into the station stash.
        /// </summary>
        private void ExchangePageOnTransferItemsToStation()
        {
            var itemsList = new List<BasePickupItem>();
            var faction = _factions.Get(_station.OwnerFactionId, true);
            // Nothing moves while the active storage is the recycling storage and recycling is in
            // progress.
            if (ReferenceEquals(_activeShipCargo, _magnumCargo.RecyclingStorage) && _magnumCargo.RecyclingInProgress)
            {
                return;
            }
            foreach (var item in _activeShipCargo.Items)
            {
                if (TradeSystem.IsValidItem(faction, _station, item.Id))
                {
                    itemsList.Add(item);
                }
            }

            // Matches are gathered first and moved in a second loop, so the moves do not run
            // inside the enumeration of `_activeShipCargo.Items`.
            foreach (var item in itemsList)
            {
                _station.Stash.ExpandHeightAndPutItem(item);
            }
            RefreshView();
        }
    }
}
