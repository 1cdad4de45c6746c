/*
 * Lets the player load a trade shuttle from the ship cargo and send it to the stations of one
 * space object. Configure must run before showing: it stores the target, resets item factory
 * modifiers, corrects stack counts and durability in every cargo storage, sets up the inherited
 * cargo view and collects the matching stations. Control-click moves items between cargo and
 * shuttle storage, and RefreshView keeps the send button enabled only while the shuttle holds
 * items. Sending sells to each eligible station, moves the proceeds and any unsold items into the
 * department's result storage, empties the shuttle and sends it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false)]
    public class TradeShuttleScreen : ScreenWithShipCargo
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private CommonButton _sendShuttleButton;
        [SerializeField] private ItemGrid _tradeShuttleItemGrid;
        [Inject] private readonly Stations _stations;

        /// <summary>
        /// The screen works with no mercenary selected; Configure also sets _merc to null.
        /// </summary>
        protected override bool AllowClickWithoutMerc { get { return true; } }
        
        private string                  _spaceObjectId;
        private List<Station>           _stationsInSpaceObject = new List<Station>();
        private TradeShuttleDepartment  _tradeShuttleDepartment;
        public void Configure(string spaceObjectId)
        {
            _spaceObjectId = spaceObjectId;
            _tradeShuttleDepartment = apc.GetDepartment<TradeShuttleDepartment>();

            _merc = null;
            // Modifiers are reset to neutral values (stack bonus 0, durability multipliers 1)
            // before the cargo stacks and durability are corrected.
            SingletonMonoBehaviour<ItemFactory>.Instance.SetConsumablesStackBonus(0);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetWeaponDurabilityMult(1);
            SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(1);
            
            foreach (var storage in _magnumCargo.ShipCargo)
            {
                ItemInteractionSystem.FixStacksCount(storage);
                ItemInteractionSystem.FixItemDurability(storage);
            }
            ItemInteractionSystem.FixStacksCount(_magnumCargo.RecyclingStorage);
            ItemInteractionSystem.FixItemDurability(_magnumCargo.RecyclingStorage);
            
            Configure();
            
            _tradeShuttleItemGrid.Initialize(_tradeShuttleDepartment.TradeShuttleStorage);

            RefreshSendShuttleButton(!_tradeShuttleItemGrid.Storage.Empty);
            
            // Cleared first, so repeated Configure calls hold only the stations whose
            // SpaceObjectId equals the new target.
            _stationsInSpaceObject.Clear();
            foreach (var station in _stations.Values)
            {
                if (station.SpaceObjectId == _spaceObjectId)
                {
                    _stationsInSpaceObject.Add(station);
                }
            }
        }

        /// <summary>
        /// After the base refresh the shuttle grid is rebuilt, and the send button is enabled only
        /// while the shuttle storage has items.
        /// </summary>
        public override void RefreshView()
        {
            base.RefreshView();
            _tradeShuttleItemGrid.Initialize(_tradeShuttleDepartment.TradeShuttleStorage);
            RefreshSendShuttleButton(!_tradeShuttleItemGrid.Storage.Empty);
        }

        protected override void Awake()
        {
            base.Awake();
            _backButton.OnClick += BackButtonOnClick;
            _sendShuttleButton.OnClick += SendShuttleButtonOnClick;
            
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.TradeShuttleOpen);
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back(true);
        }

        private void SendShuttleButtonOnClick(CommonButton obj, int clickCount)
        {
            DoExchange();
            UI.BackToDefault();
        }

        /// <summary>
        /// Stations are visited in _stationsInSpaceObject order. The loop stops once the shuttle
        /// storage is empty and skips stations whose owner faction's player reputation is below the
        /// global minimum. Each sale writes its returns into resOutput.
        /// </summary>
        private void DoExchange()
        {
            List<BasePickupItem> resOutput = new List<BasePickupItem>();
            foreach (var station  in _stationsInSpaceObject)
            {
                if (_tradeShuttleDepartment.TradeShuttleStorage.Empty) break;

                if (_factions.Get(station.OwnerFactionId).PlayerReputation < Data.Global.TradeMinReputationToExchange) continue;
                TradeSystem.SellItems(apc, _factions, _itemsPrices, _statistics, station, resOutput, _tradeShuttleDepartment.TradeShuttleStorage, _difficulty, true, apc.TradeShuttleValueOfItems, out _);
                // resOutput is never cleared between stations, so items from an earlier station are
                // added to the result storage again on each later pass.
                foreach (var resultItem in resOutput)
                {
                    _tradeShuttleDepartment.ResultStorage.AddItemAndReshuffleOptional(resultItem);
                }
            }

            // Items no station took go to the result storage as well, walked through a copy of
            // Items. The shuttle storage is then emptied and the shuttle is sent.
            if (!_tradeShuttleDepartment.TradeShuttleStorage.Empty)
            {
                resOutput.Clear();
                resOutput = new List<BasePickupItem>(_tradeShuttleDepartment.TradeShuttleStorage.Items);
                foreach (var resultItem in resOutput)
                {
                    _tradeShuttleDepartment.ResultStorage.AddItemAndReshuffleOptional(resultItem);
                }
            }
            _tradeShuttleDepartment.TradeShuttleStorage.RemoveAllItems();
            _tradeShuttleDepartment.SendShuttle();
            UI.BackToDefault();
        }
        
        /// <summary>
        /// Items from ship cargo go into the shuttle storage, which grows in height to fit them.
        /// Any other item is removed from its storage and put back into the active ship cargo; the
        /// local keeps the item reference across the removal.
        /// </summary>
        protected override void DragControllerControlClickCallback(ItemSlot obj)
        {
            if (obj.Item.Storage.Source == ItemStorageSource.ShipCargo)
            {
                _tradeShuttleDepartment.TradeShuttleStorage.ExpandHeightAndPutItem(obj.Item);
            }
            else
            {
                var item = obj.Item;
                obj.Item.Storage.Remove(obj.Item, true);
                MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item, _activeShipCargo, false, false);
            }

            
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.TakeItem);
            RefreshView();
        }
        
        private void RefreshSendShuttleButton(bool active)
        {
            _sendShuttleButton.SetInteractable(active, true);
        }
    }
}
