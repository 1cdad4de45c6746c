/*
 * Runs the trade shuttle cycle. InvokeRequestAction opens the starmap on the current location, and
 * SendShuttle sets a return time and ShuttleInMove. Once that time has passed, CheckShuttleArrived
 * moves everything in ResultStorage into Magnum cargo and starts a restore cooldown. CanTrade is
 * false while the shuttle is away or cooling down, and every timer is a saved space time.
 */
using System;

namespace MELLAFEN
{
    public class TradeShuttleDepartment : MagnumDepartment
    {
        [Save] public bool ShuttleInMove;
        
        [Save] private DateTime _shuttleReturnTime;
        [Save] private DateTime _shuttleRestoreTime;
        
        public bool ShuttleInCooldown   => _spaceTime.Time < _shuttleRestoreTime;
        public bool CanTrade            => IsActiveDepartment() && !ShuttleInMove && !ShuttleInCooldown;
        public override bool AddToFastAccess       => true;
        
        /// <summary>
        /// Both storages are 6 by 5 station cargo grids; only ResultStorage is emptied here, on
        /// arrival.
        /// </summary>
        [Save] public ItemStorage TradeShuttleStorage = new ItemStorage(ItemStorageSource.StationCargo, 6, 5);
        [Save] public ItemStorage ResultStorage       = new ItemStorage(ItemStorageSource.StationCargo, 6, 5);
        
        [Inject(false)] private readonly SpaceTime _spaceTime;
        [Inject(false)] private readonly MagnumCargo _magnumCargo;
        
        public TradeShuttleDepartment()
        {}

        public TradeShuttleDepartment(string departmentId) : base(departmentId)
        {}
        
        public override bool IsOnCooldown()
        {
            return !CanTrade;
        }

        /// <summary>
        /// Stores the spaceship screen's focus, then hides the other screens and shows the starmap
        /// with the current space object selected as destination.
        /// </summary>
        public override bool InvokeRequestAction()
        {
            if (!IsActiveDepartment() || !CanTrade || _travelMetadata.IsInTravel)
            {
                return false;
            }
            
            UI.Get<SpaceshipScreen>().StoreFocus();
            UI.Chain<StarmapScreen>()
                .HideAll()
                .Show()
                .Fallback<SpaceHudScreen>()
                .Invoke(v =>
                {
                    v.SelectDestination(_travelMetadata.CurrentSpaceObject);
                });

            return true;
        }

        /// <summary>
        /// Does not check CanTrade. The int cast drops any fractional part of the move hours, and
        /// the shuttle counts as away until CheckShuttleArrived sees the return time pass.
        /// </summary>
        public void SendShuttle()
        {
            var moveHours = (int)_magnumSpaceship.TradeShuttleMoveSpeed;
            _shuttleReturnTime = _spaceTime.Time.AddHours(moveHours);
            ShuttleInMove = true;
            
            UI.Staff.NotificationPanel.AddNotification(Localization.Get("notification.tradeshuttle.dispatch"));
        }

        public void CheckShuttleArrived()
        {
            // Space time must be strictly later than the return time, so at exactly the return
            // time the shuttle is still away.
            if (ShuttleInMove && _spaceTime.Time > _shuttleReturnTime)
            {
                ShuttleInMove = false;
                var restoreHours = (int)_magnumSpaceship.TradeShuttleRestoreSpeed;
                // The restore cooldown counts from the moment arrival is detected, not from the
                // scheduled return time.
                _shuttleRestoreTime = _spaceTime.Time.AddHours(restoreHours);

                var items = ResultStorage.Items;
                for (var i = items.Count - 1; i >= 0; i--)
                {
                    items[i].ExaminedItem = false;
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, items[i], null, false, false);
                }
                
                // Runs after every item has been passed to cargo, leaving ResultStorage empty for
                // the next trip.
                ResultStorage.RemoveAllItems();
                UI.Staff.NotificationPanel.AddNotification(Localization.Get("notification.tradeshuttle.arrived"));
            }
        }
        
        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }
            
            // Checked in this order: ready first, then time until return, then time until the
            // cooldown ends; empty otherwise.
            if (CanTrade)
            {
                return Localization.Get("ui.magnum.tradeshuttle.ready");
            }

            if (ShuttleInMove)
            {
                var restTime = _shuttleReturnTime.Subtract(_spaceTime.Time);
                return FormatHelper.SafeFormat(
                    Localization.Get("ui.magnum.tradeshuttle.arrivedtime"),
                    FormatHelper.ToLocalizedDaysAndHours(restTime));
            }

            if (ShuttleInCooldown)
            {
                var restTime = _shuttleRestoreTime.Subtract(_spaceTime.Time);
                return FormatHelper.SafeFormat(
                    Localization.Get("ui.magnum.tradeshuttle.cooldown"), 
                    FormatHelper.ToLocalizedDaysAndHours(restTime));
            }
            
            return string.Empty;
        }
    }
}
